/*
 * A result holding only a message; it is distinct from Model.Base.Result, which carries Success
 * and Error.
 */
namespace FennoMex.ServiceModel.Model
{
    public class Result
    {
        public string Message { get; set; }
    }
}
