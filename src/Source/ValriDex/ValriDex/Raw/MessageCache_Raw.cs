/*
 * Records each log call as a message type and text pair in arrival order, and later passes the
 * pairs on to another IMessage.
 */
using System.Collections.Generic;

namespace BelneLia.Ethylene.Furnace
{
    // Caches message and output it later, useful for replay the logging of a temporary object
    class MessageCache : IMessage
    {
        class Item
        {
            internal MessageType messageType;
            internal string message;
        }
        private List<Item> _list = new List<Item>();
        internal void Clear()
        {
            _list.Clear();
        }
        /// <summary>
        /// Replays in the original order without clearing the list, so it can be called more than
        /// once; a null output is ignored.
        /// </summary>
        internal void Replay(IMessage output)
        {
            if (output != null)
            {
                foreach (Item item in _list)
                {
                    output.Log(item.messageType, item.message);
                }
            }
        }
        public void Log(MessageType messageType, string message)
        {
            Item item = new Item();
            item.message = message;
            item.messageType = messageType;
            _list.Add(item);
        }
    }
}
