/*
 * Names the two OOMF versions that can be selected, V35 and V36.
 */
namespace BelneLia.Artemis.RSInfrastructure
{
    public enum OOMFVERSION
    {
        V35,
        V36
    }
}
