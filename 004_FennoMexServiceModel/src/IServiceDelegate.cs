/*
 * Callback contract through which a service call hands its result, success flag and message back
 * to the caller.
 */
using FennoMex.ServiceModel.Model;


namespace FennoMex.ServiceModel
{
    public interface IServiceDelegate<T>
    {
        void HandleServiceResults(T resultRootObject, bool isSuccessfull, string message);
    }
}
