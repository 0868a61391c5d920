/*
 * Callbacks through which record processing reports its start, each record, errors and its end,
 * and checks whether to abort.
 */
namespace PELVOTO {
    public interface IRecordProgress {
        void DoBegin(int value);
        void DoNewRecord(int index, string record, bool completed);
        void DoError(string error);
        void DoEnd(bool completed);
        bool IsAborting { get; }
        void DoRealTimeRecord(string record);
    }
}
