/*
 * Carries callback settings as public mutable fields with no methods or validation, so other code
 * reads and writes them directly; the msr_, pin_ and lcd_ name prefixes group related settings.
 */
using System.Runtime.CompilerServices;

namespace GardaTia
{
    public class EMV_Callback
    {
        public int msr_swipeTimeout;
        public int msr_displayMessage;
        public EMV_PIN_MODE pin_pinMode;
        public int pin_entryStartTimeout;
        public int pin_entryInterval;
        public byte[] pin_KSN;
        public byte[] pin_truncatedPAN;

        public EMV_CALLBACK_TYPE callbackType;
        public EMV_LCD_DISPLAY_MODE lcd_displayMode;
        public int lcd_entryTimeout;
        public int lcd_entryTimeoutMinor;
        public byte[] language;
        public byte[] lcd_messages;
        public ushort lcd_backlightTimeout;
        public bool maskEntry;
        public byte[] KVC;


    }
}
