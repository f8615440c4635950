// Stand-in for Redemption's RedemptionLoader helper (shipped with Redemption as source): creates RDO sessions without registering the COM dll.
namespace Redemption
{
    public static class RedemptionLoader
    {
        public static string DllLocation32Bit { get; set; }

        public static string DllLocation64Bit { get; set; }

        public static RDOSession new_RDOSession()
        {
            return new RedemptionStandIn.StandInRdoSession();
        }
    }
}
