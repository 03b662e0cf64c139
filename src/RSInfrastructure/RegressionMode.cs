/*
 * Selects what a run does: prediction, one of three tuning modes, saving, or Unknown.
 */
namespace BelneLia.Artemis.RSInfrastructure
{
    public enum RegressionMode
    {
        ROMPredict, //0
        ROMTune1, //1
        ROMTune2, //2
        ROMTune3, //3
        ROMSave, //4
        Unknown //5
    }
}
