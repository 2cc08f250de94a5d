/*
 * Holds a plain pair of an integer ID and a long time value.
 */
namespace Calveno.UI
{
    class ButtonLimits
    {
        public int ID;
        public long time;
    }
}
