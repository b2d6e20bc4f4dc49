/*
 * Abstract base giving a Name that is read-only to outside code but set internally through _name,
 * plus a Tag object any caller may read or replace.
 */
using System;

namespace BelneLia.Ethylene.Maths.Nlp
{
    [Serializable()]
    public abstract class NlpBase
    {
        internal string _name;
        internal object _tag;

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        protected NlpBase()
        {
        }
    }
}
