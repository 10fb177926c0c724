/*
 * Holder for shared material operations imported with "using static" by VRayBlendMtl; it holds
 * none that the code here calls.
 */
namespace selratia
{
    public static class Operations
    {
    }
}
