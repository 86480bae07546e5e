// Stand-in for Microsoft.WindowsCE.Forms, the handheld's forms library, which exists only on
// Windows CE. It holds just the members BelviMex uses; there is no soft keyboard or hardware
// button on the desktop, so InputPanel and HardwareButton only keep what they are given.
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public enum HardwareKeys
    {
        None = 0,
        ApplicationKey1 = 193,
        ApplicationKey2 = 194,
        ApplicationKey3 = 195,
        ApplicationKey4 = 196,
        ApplicationKey5 = 197,
        ApplicationKey6 = 198
    }

    public class InputPanel : Component
    {
        public InputPanel(IContainer container)
        {
            container.Add(this);
        }

        public bool Enabled { get; set; }
    }

    public class HardwareButton : Component
    {
        public Control AssociatedControl { get; set; }
        public HardwareKeys HardwareKey { get; set; }
    }
}
