// Stand-in for OpenNETCF.WindowsCE.PowerManagement, the handheld's power manager. A desktop
// never suspends, so PowerUp is never raised and SetOnState has nothing to wake.
namespace OpenNETCF.WindowsCE
{
    public delegate void PowerEventHandler();

    public static class PowerManagement
    {
        public static event PowerEventHandler PowerUp;

        public static void SetOnState()
        {
        }
    }
}
