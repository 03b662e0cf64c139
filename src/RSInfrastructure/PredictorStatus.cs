/*
 * Status codes for a predictor: OK and NOT_READY, failures about missing, unloadable, unparsable
 * or reactor-inconsistent input and HYP files, and a default-tuning notice.
 */
namespace BelneLia.Artemis.RSInfrastructure
{
    public enum PredictorStatus
    {
        OK,
        UNABLE_TO_LOAD_HYPFILE,
        INPUTDATAFILE_AND_HYPFILE_ARE_REACTOR_INCONSISTENT,
        UNKNOWN_PROBLEM,
        INPUTDATAFILE_MISSING,
        HYPFILE_MISSING,
        UNABLE_TO_PARSE_HYPFILE,
        HYPFILE_NOT_SET_PROCEDING_WITH_DEFAULT_TUNING_PARAMETERS,
        NOT_READY
    }

}
