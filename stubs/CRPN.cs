// Stand-in for CRPN, the licence key authority that computes a device's registration code. No
// key exists here: CalculateKey gives no key, so every registration code is refused.
namespace IXVALIO.Usage.Checker
{
    public class CRPN
    {
        public string CalculateKey(string deviceID, int seed)
        {
            return null;
        }
    }
}
