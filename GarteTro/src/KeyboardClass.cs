/*
 * Turns WPF key events into integer key codes. Special keys such as arrows and function keys map
 * to EnumSpecialKey values, letters and number-pad digits are built from the key's name, and the
 * rest are translated through the Win32 ToUnicode call. UpdateModifierStateGivenEvent must be
 * called on each key down and up before GetUnicodeChar, because the Shift bit and Caps Lock flag
 * it keeps are what GetUnicodeChar uses to choose letter case. The modifier state is per instance,
 * so one instance should see every key event of one input stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace GarteTro
{
    class KeyboardClass
    {
        #region STATIC_DECLARATIONS
        /// <summary>
        /// Win32 translation of a virtual key and a 256-byte keyboard state into characters written
        /// to pwszBuff; GetCharFromKey reads its return value.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(
            uint wVirtKey,
            uint wScanCode,
            byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)]
               StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(
            uint uCode, MapType uMapType);

        /// <summary>
        /// Only MAPVK_VK_TO_VSC is used here, to get the scan code that ToUnicode expects.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }
        #endregion

        /// <summary>
        /// Keys found here skip any character translation and are sent as their EnumSpecialKey
        /// value; Add throws on a duplicate, so each Key may appear only once.
        /// </summary>
        public Dictionary<Key, EnumSpecialKey> mapKeysWithSpecialMeaning = new Dictionary<Key, EnumSpecialKey>();

        /// <summary>
        /// Bit set of EnumModifierKeyMask flags, changed only by UpdateModifierStateGivenEvent.
        /// </summary>
        private byte mModifierKeyState = 0;
        /// <summary>
        /// Copied from the live Caps Lock toggle at the end of each modifier update; it is not
        /// re-read when a character is built.
        /// </summary>
        private bool mCapsLockIsToggledOn = false;

        
        public KeyboardClass()
        {
            InitializeDictionaries();
        }

        private void InitializeDictionaries()
        {
            mapKeysWithSpecialMeaning.Add(Key.Back, EnumSpecialKey.XK_BackSpace);
            mapKeysWithSpecialMeaning.Add(Key.Space, EnumSpecialKey.XK_Space);
            mapKeysWithSpecialMeaning.Add(Key.Tab, EnumSpecialKey.XK_Tab);
            mapKeysWithSpecialMeaning.Add(Key.Return, EnumSpecialKey.XK_Return);
            mapKeysWithSpecialMeaning.Add(Key.Escape, EnumSpecialKey.XK_Escape);
            mapKeysWithSpecialMeaning.Add(Key.Delete, EnumSpecialKey.XK_Delete);
            mapKeysWithSpecialMeaning.Add(Key.Insert, EnumSpecialKey.XK_Insert);
            mapKeysWithSpecialMeaning.Add(Key.Home, EnumSpecialKey.XK_Home);
            mapKeysWithSpecialMeaning.Add(Key.End, EnumSpecialKey.XK_End);
            mapKeysWithSpecialMeaning.Add(Key.Prior, EnumSpecialKey.XK_Page_Up);
            mapKeysWithSpecialMeaning.Add(Key.Left, EnumSpecialKey.XK_Left);
            mapKeysWithSpecialMeaning.Add(Key.Right, EnumSpecialKey.XK_Right);
            mapKeysWithSpecialMeaning.Add(Key.Up, EnumSpecialKey.XK_Up);
            mapKeysWithSpecialMeaning.Add(Key.Down, EnumSpecialKey.XK_Down);
            mapKeysWithSpecialMeaning.Add(Key.F1, EnumSpecialKey.XK_F1);
            mapKeysWithSpecialMeaning.Add(Key.F2, EnumSpecialKey.XK_F2);
            mapKeysWithSpecialMeaning.Add(Key.F3, EnumSpecialKey.XK_F3);
            mapKeysWithSpecialMeaning.Add(Key.F4, EnumSpecialKey.XK_F4);
            mapKeysWithSpecialMeaning.Add(Key.F5, EnumSpecialKey.XK_F5);
            mapKeysWithSpecialMeaning.Add(Key.F6, EnumSpecialKey.XK_F6);
            mapKeysWithSpecialMeaning.Add(Key.F7, EnumSpecialKey.XK_F7);
            mapKeysWithSpecialMeaning.Add(Key.F8, EnumSpecialKey.XK_F8);
            mapKeysWithSpecialMeaning.Add(Key.F9, EnumSpecialKey.XK_F9);
            mapKeysWithSpecialMeaning.Add(Key.F10, EnumSpecialKey.XK_F10);
            mapKeysWithSpecialMeaning.Add(Key.F11, EnumSpecialKey.XK_F11);
            mapKeysWithSpecialMeaning.Add(Key.F12, EnumSpecialKey.XK_F12);
            mapKeysWithSpecialMeaning.Add(Key.Divide, EnumSpecialKey.XK_KP_Divide);
            mapKeysWithSpecialMeaning.Add(Key.Multiply, EnumSpecialKey.XK_KP_Multiply);
            mapKeysWithSpecialMeaning.Add(Key.Subtract, EnumSpecialKey.XK_KP_Subtract);
            mapKeysWithSpecialMeaning.Add(Key.Add, EnumSpecialKey.XK_KP_Add);
            mapKeysWithSpecialMeaning.Add(Key.Decimal, EnumSpecialKey.XK_KP_DECIMAL);
        }

        /// <summary>
        /// Given a key and the current modifier key state, determine the corresponding
        /// Unicode character.
        /// </summary>
        /// <param name="theKey"></param>
        /// <param name="theUnicodeKey"></param>
        /// <param name="setEventAsHandled"></param>
        /// <returns></returns>
        public bool GetUnicodeChar(Key theKey, out int theUnicodeKey, out bool setEventAsHandled)
        {
            bool isValidUnicodeChar = false;
            setEventAsHandled = false;
            theUnicodeKey = 0;

            // The branches below are chosen by the text of the enum name, for example "A",
            // "NumPad7" or "OemComma".
            String keyName = theKey.ToString();

            // Only this branch sets setEventAsHandled, so the caller can keep WPF from also acting
            // on keys like Tab or the arrows.
            if (mapKeysWithSpecialMeaning.ContainsKey(theKey))
            {
                isValidUnicodeChar = true;
                theUnicodeKey = (int)mapKeysWithSpecialMeaning[theKey];
                setEventAsHandled = true;
            }
            else if (keyName.Count() == 1)
            {
                // Single-character key names are upper-case letters, and Shift and Caps Lock
                // cancel each other out. Key.A gives 'A' (65) with just Shift or just Caps Lock,
                // and 'a' (97) with neither or both.
                isValidUnicodeChar = true;

                char keyValue;
                if (!mCapsLockIsToggledOn)
                {
                    if ((mModifierKeyState & (byte)EnumModifierKeyMask.ShiftModifier) == (byte)EnumModifierKeyMask.ShiftModifier)
                    {
                        keyValue = keyName[0];
                    }
                    else
                    {
                        keyValue = keyName.ToLower()[0];
                    }
                }
                else
                {
                    if ((mModifierKeyState & (byte)EnumModifierKeyMask.ShiftModifier) == (byte)EnumModifierKeyMask.ShiftModifier)
                    {
                        keyValue = keyName.ToLower()[0];
                    }
                    else
                    {
                        keyValue = keyName[0];
                    }
                }

                theUnicodeKey = System.Convert.ToInt32(keyValue);
            }
            else if ((keyName.Count() == 7) && (keyName.Contains("NumPad")))
            {
                // Names "NumPad0" to "NumPad9" are seven characters long with the digit last, so
                // NumPad7 yields '7' (55) whatever the modifiers.
                isValidUnicodeChar = true;
                char keyValue;
                //ignore shift 
                keyValue = keyName[6];
                theUnicodeKey = System.Convert.ToInt32(keyValue);
            }
            else if (keyName.Count() > 0) //I believe we're sending all other unprintable chars which show up as lowercase letters, punctuation, prime notation, and strings
            {
                // All other keys are translated by ToUnicode using the current keyboard state.
                // GetCharFromKey returns ' ' when no character comes back, so that value means
                // nothing to send; the method then returns false with a code of 0.
                char keyValue = GetCharFromKey(theKey);
                if (keyValue != ' ')
                {
                    isValidUnicodeChar = true;
                    theUnicodeKey = System.Convert.ToInt32(keyValue);
                }
                else
                { 
                    // Only the top-row digit keys get a second try, translated against an
                    // untouched state array so that the plain digit comes out.
                    if ((theKey == Key.D0) ||
                        (theKey == Key.D1) ||
                        (theKey == Key.D2) ||
                        (theKey == Key.D3) ||
                        (theKey == Key.D4) ||
                        (theKey == Key.D5) ||
                        (theKey == Key.D6) ||
                        (theKey == Key.D7) ||
                        (theKey == Key.D8) ||
                        (theKey == Key.D9))
                    {
                        keyValue = GetCharFromKey(theKey, false); //Fix for Japanese IME where the Current OS's IME messes up key interpretation. See https://stackoverflow.com/questions/5432038/c-sharp-wpf-text-input-gives-wrong-special-characters
                        if (keyValue != ' ')
                        {
                            isValidUnicodeChar = true;
                            theUnicodeKey = System.Convert.ToInt32(keyValue);
                        }
                    }
                }
            }
            // True means theUnicodeKey holds a code to send; false leaves it at 0.
            return isValidUnicodeChar;
        }
        
        /// <summary>
        /// This method examines the state of the keyboard when keystoke/keydown event is raised.
        /// It tracks if CTRL, ALT, or SHIFT keys are transitioning from up to down or down to up
        /// additionally, if Caps lock is toggled on.
        /// </summary>
        /// <param name="theKeyBoardAtTimeOfEvent"></param>
        /// <param name="isKeyDown"></param>
        public EnumModifierKeyMask UpdateModifierStateGivenEvent(KeyboardDevice theKeyBoardAtTimeOfEvent, bool isKeyDown)
        {
            // Stays NoModifier unless a tracked bit changes in this call, so repeated key-downs of
            // a held modifier report nothing.
            EnumModifierKeyMask eventKey = EnumModifierKeyMask.NoModifier;
            ModifierKeys tempKeys = theKeyBoardAtTimeOfEvent.Modifiers;
            // A key-up that leaves no modifier held clears one tracked bit, tested in the order
            // Shift, Ctrl, Alt. With Shift and Ctrl both tracked, one such event clears only
            // Shift, and a later one clears Ctrl.
            if (!isKeyDown && (tempKeys == System.Windows.Input.ModifierKeys.None))
            {
                if ((mModifierKeyState & (byte)EnumModifierKeyMask.ShiftModifier) == (byte)EnumModifierKeyMask.ShiftModifier)
                {
                    // XOR clears the bit here because the test above proved it was set.
                    mModifierKeyState ^= (byte)EnumModifierKeyMask.ShiftModifier;
                    eventKey = EnumModifierKeyMask.ShiftModifier;
                }
                else if ((mModifierKeyState & (byte)EnumModifierKeyMask.CtrlModifier) == (byte)EnumModifierKeyMask.CtrlModifier)
                {
                    mModifierKeyState ^= (byte)EnumModifierKeyMask.CtrlModifier;
                    eventKey = EnumModifierKeyMask.CtrlModifier;
                }
                else if ((mModifierKeyState & (byte)EnumModifierKeyMask.AltModifier) == (byte)EnumModifierKeyMask.AltModifier)
                {
                    mModifierKeyState ^= (byte)EnumModifierKeyMask.AltModifier;
                    eventKey = EnumModifierKeyMask.AltModifier;
                }
            }
            else if (isKeyDown && (tempKeys != ModifierKeys.None))
            {
                // Modifiers must equal exactly one value, so a combination such as Shift plus
                // Control matches none of the branches and leaves the state unchanged; the Windows
                // key alone is ignored too.
                if ((tempKeys != ModifierKeys.Windows))
                {
                    // The bit is set only while it is clear, so the first key-down of a modifier
                    // is reported and auto-repeat is not.
                    if ((tempKeys == ModifierKeys.Shift) && ((mModifierKeyState & (byte)EnumModifierKeyMask.ShiftModifier) == 0))
                    {
                        mModifierKeyState |= (byte)EnumModifierKeyMask.ShiftModifier;
                        eventKey = EnumModifierKeyMask.ShiftModifier;
                    }
                    else if ((tempKeys == ModifierKeys.Control) && ((mModifierKeyState & (byte)EnumModifierKeyMask.CtrlModifier)) == 0)
                    {
                        mModifierKeyState |= (byte)EnumModifierKeyMask.CtrlModifier;
                        eventKey = EnumModifierKeyMask.CtrlModifier;
                    }
                    else if ((tempKeys == ModifierKeys.Alt) && ((mModifierKeyState & (byte)EnumModifierKeyMask.AltModifier)) == 0)
                    {
                        mModifierKeyState |= (byte)EnumModifierKeyMask.AltModifier;
                        eventKey = EnumModifierKeyMask.AltModifier;
                    }
                }
            }
            // Caps Lock is re-read on every call, key up or down, so GetUnicodeChar sees the
            // toggle as of the last update.
            mCapsLockIsToggledOn = Keyboard.IsKeyToggled(System.Windows.Input.Key.Capital);
            return eventKey;
        }

        /// <summary>
        /// Returns ' ' for keys that produce no character, which callers treat as nothing to send.
        /// With useKeyboardState false the state array is left as allocated, so no held modifier or
        /// toggle affects the result.
        /// </summary>
        public static char GetCharFromKey(Key key, bool useKeyboardState = true)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            // ToUnicode expects one byte per virtual key, hence 256 entries.
            byte[] keyboardState = new byte[256];
            if (useKeyboardState)
            {
                GetKeyboardState(keyboardState);
            }

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            // Room for two UTF-16 units; Capacity is passed as the buffer size so ToUnicode writes
            // no more than that.
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            // -1 marks a dead key and 0 means no translation, and both leave ' '. Any positive
            // count takes only the first character written.
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }
    }


   
}
