/*
 * Three message behaviour choices, stored as int values zero to two.
 */
namespace BelneLia.Ethylene.Furnace
{
   public enum LPMessageBehaviour : int
   {
      All = 0,
      Debug = 1,
      Last = 2,
   }
}
