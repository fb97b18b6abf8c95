namespace GarteTro
{
    /// <summary>
    /// Defines key modifiers.
    /// </summary>
    public enum EnumModifierKeyMask
    {
        /// <summary>
        /// No modifier
        /// </summary>
        NoModifier = 0,
        /// <summary>
        /// Shift modifier
        /// </summary>
        ShiftModifier = 1,
        /// <summary>
        /// Ctrl modifier
        /// </summary>
        CtrlModifier = 2,
        /// <summary>
        /// Alt modifier
        /// </summary>
        AltModifier = 4,
    }

    /// <summary> 
    /// Mouse Buttons.
    /// </summary> 
    public enum EnumButtonMask
    {
        /// <summary>
        /// No button is pressed
        /// </summary>
        BtnUp = 0,
        /// <summary>
        /// Left button is pressed
        /// </summary>
        LeftBtnDown = 1,
        /// <summary>
        /// Middle button is pressed
        /// </summary>
        MiddleBtnDown = 2,
        /// <summary>
        /// Right button is pressed
        /// </summary>
        RightBtnDown = 4,
    }

    /// <summary> 
    /// Key symbols that do not have printable representation in ASCII table.
    /// </summary> 
    public enum EnumSpecialKey
    {
        /// <summary>
        /// Backspace key.
        /// </summary>
        XK_BackSpace = 0xff08,
        /// <summary>
        /// Tab key.
        /// </summary>
        XK_Tab = 0xff09,
        /// <summary>
        /// Enter key.
        /// </summary>
        XK_Return = 0xff0d,
        /// <summary>
        /// Escape key
        /// </summary>
        XK_Escape = 0xff1b,
        /// <summary>
        /// Delete key
        /// </summary>
        XK_Delete = 0xffff,
        /// <summary>
        /// Insert key
        /// </summary>
        XK_Insert = 0xff63,
        /// <summary>
        /// Space key
        /// </summary>
        XK_Space = 32,

        /* Cursor control, motion */
        /// <summary>
        /// Home key
        /// </summary>
        XK_Home = 0xff50,
        /// <summary>
        /// End key
        /// </summary>
        XK_End = 0xff57,
        /// <summary>
        /// PgUp key
        /// </summary>
        XK_Page_Up = 0xff55,
        /// <summary>
        /// PgDn key
        /// </summary>
        XK_Next = 0xff56,
        /// <summary>
        /// Left arrow key
        /// </summary>
        XK_Left = 0xff51,
        /// <summary>
        /// Up arrow key
        /// </summary>
        XK_Up = 0xff52,
        /// <summary>
        /// Right arrow key
        /// </summary>
        XK_Right = 0xff53,
        /// <summary>
        /// Down arrow key
        /// </summary>
        XK_Down = 0xff54,

        /* Keypad alphanumeric keys */
        /// <summary>
        /// Keypad home key
        /// </summary>
        XK_KP_Home = 0xff95,
        /// <summary>
        /// Keypad end key
        /// </summary>
        XK_KP_End = 0xff9c,
        /// <summary>
        /// Keypad PgUp key
        /// </summary>
        XK_KP_Page_Up = 0xff9a,
        /// <summary>
        /// Keypad PgDn key
        /// </summary>
        XK_KP_Page_Down = 0xff9b,
        /// <summary>
        /// Keypad PgDn key
        /// </summary>
        XK_KP_Next = 0xff9b,

        /// <summary>
        /// Keypad 0
        /// </summary>
        XK_KP_0 = 0xffb0,
        /// <summary>
        /// Keypad 1
        /// </summary>
        XK_KP_1 = 0xffb1,
        /// <summary>
        /// Keypad 2
        /// </summary>
        XK_KP_2 = 0xffb2,
        /// <summary>
        /// Keypad 3
        /// </summary>
        XK_KP_3 = 0xffb3,
        /// <summary>
        /// Keypad 4
        /// </summary>
        XK_KP_4 = 0xffb4,
        /// <summary>
        /// Keypad 5
        /// </summary>
        XK_KP_5 = 0xffb5,
        /// <summary>
        /// Keypad 6
        /// </summary>
        XK_KP_6 = 0xffb6,
        /// <summary>
        /// Keypad 7
        /// </summary>
        XK_KP_7 = 0xffb7,
        /// <summary>
        /// Keypad 8
        /// </summary>
        XK_KP_8 = 0xffb8,
        /// <summary>
        /// Keypad 9
        /// </summary>
        XK_KP_9 = 0xffb9,
        /// <summary>
        /// Keypad /
        /// </summary>
        XK_KP_Divide = 0xffaf,
        /// <summary>
        /// Keypad *
        /// </summary>
        XK_KP_Multiply = 0xffaa,
        /// <summary>
        /// Keypad -
        /// </summary>
        XK_KP_Subtract = 0xffad,
        /// <summary>
        /// Keypad +
        /// </summary>
        XK_KP_Add = 0xffab,
        /// <summary>
        /// Keypad ,
        /// </summary>
        XK_KP_DECIMAL = 0xffae,

        /// <summary>
        /// F1 key
        /// </summary>
        XK_F1 = 0xffbe,
        /// <summary>
        /// F2 key
        /// </summary>
        XK_F2 = 0xffbf,
        /// <summary>
        /// F3 key
        /// </summary>
        XK_F3 = 0xffc0,
        /// <summary>
        /// F4 key
        /// </summary>
        XK_F4 = 0xffc1,
        /// <summary>
        /// F5 key
        /// </summary>
        XK_F5 = 0xffc2,
        /// <summary>
        /// F6 key
        /// </summary>
        XK_F6 = 0xffc3,
        /// <summary>
        /// F7 key
        /// </summary>
        XK_F7 = 0xffc4,
        /// <summary>
        /// F8 key
        /// </summary>
        XK_F8 = 0xffc5,
        /// <summary>
        /// F9 key
        /// </summary>
        XK_F9 = 0xffc6,
        /// <summary>
        /// F10 key
        /// </summary>
        XK_F10 = 0xffc7,
        /// <summary>
        /// F11 key
        /// </summary>
        XK_F11 = 0xffc8,
        /// <summary>
        /// F12 key
        /// </summary>
        XK_F12 = 0xffc9,
    }

    /// <summary> 
    /// Modifier Keys.
    /// </summary> 
    public enum EnumModifierKey
    {
        /// <summary>
        /// Left Shift key
        /// </summary>
        XK_Shift_L = 0xffe1,
        /// <summary>
        /// Left Ctrl key
        /// </summary>
        XK_Control_L = 0xffe3,
        /// <summary>
        /// Left Alt key
        /// </summary>
        XK_Alt_L = 0xffe9
    }

    /// <summary>
    /// States of the Multi-Function Button Control.
    /// </summary>
    public enum EnumMultiPurposeButtonStates
    {
        /// <summary>
        /// None of the sensors on the out side are touched
        /// </summary>
        OutFacingNoneSelected = 0,
        /// <summary>
        /// One of the sensors on the out side are touched
        /// </summary>
        OutFacingOneSelected = 1,
        /// <summary>
        /// Two of the sensors on the out side are touched
        /// </summary>
        OutFacingTwoSelected = 2,
        /// <summary>
        /// Three of the sensors on the out side are touched
        /// </summary>
        OutFacingThreeSelected = 3,
        /// <summary>
        /// Four of the sensors on the out side are touched
        /// </summary>
        OutFacingFourSelected = 4,
        /// <summary>
        /// None of the sensors on the in side are touched
        /// </summary>
        InFacingNoneSelected = 5,
        /// <summary>
        /// All of the sensors on the out side are touched.
        /// The device is in a trash can.
        /// </summary>
        TrashCan = 6,
        /// <summary>
        /// The control is not visible.
        /// </summary>
        Hidden = 7
    }
}
