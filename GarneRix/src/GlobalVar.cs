/*
 * Holds a compile-time DebugMode constant, set to false.
 */
namespace GarneRix
{
    public static class GlobalVar
    {
        public const bool DebugMode = false;
    }
}
