// Stand-in for the Inframet blackbody driver: BlackBody only declares a field of this type.
namespace Inframet.BlackbodyDriver
{
    public class Blackbody
    {
    }
}
