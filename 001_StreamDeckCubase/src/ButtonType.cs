using System.Collections.Generic;

namespace StreamDeck_Cubase
{
    class ButtonType
    {
        /// <summary>
        /// if command is a hold button, it should not be on and off button, but push only.
        /// </summary>
        /// <returns>true=pushbutton, false=holdbutton</returns>
        public static bool IsPushButton(string command)
        {
            if (HoldButtons.Contains(command)) return false;
            return true;
        }

        /// <summary>
        /// Always the opposite of IsPushButton.
        /// </summary>
        public static bool IsHoldButton(string command)
        {
            if (HoldButtons.Contains(command)) return true;
            return false;
        }

        /// <summary>
        /// Commands listed here act as hold buttons; every other command, including unknown or
        /// null, counts as a push button.
        /// </summary>
        static List<string> HoldButtons = new List<string> { 
            "Transport|Fast Forward",
            "Transport|Fast Rewind",
            "Transport|Forward",
            "Transport|Rewind",

        };
    }
}
