/*
 * Reports whether every flag in the given modifier combination is currently held down.
 */
using System.Windows.Input;

namespace ZendeTia
{
    public static class KeyboardTools
    {
        public static bool IsKeyDown(ModifierKeys modifier)
        {
            return (Keyboard.Modifiers & modifier) == modifier;
        }
    }
}
