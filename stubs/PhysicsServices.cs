// Stand-in for the maker's Agilent.PhysicsServices library, which is not to be had: the one constant HWControl reads.
namespace Agilent.PhysicsServices
{
    public static class Constants
    {
        public const double PI = System.Math.PI;
    }
}
