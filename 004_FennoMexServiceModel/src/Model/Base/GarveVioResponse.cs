/*
 * Defines the reply envelopes for service calls. ServiceResult carries timing, success and error
 * details. ResponseModel<T> pairs a typed Data payload with a Result that holds a success flag and
 * error text. The self-enrolment client deserializes replies into ResponseModel<T> and reads both
 * parts.
 */
using FennoMex.ServiceModel.Model.Base;
using System;

namespace FennoMex.ServiceModel.Model.Base
{
    public class ServiceResult
    {
        public double ResponseTime { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public Guid ErrorCode { get; set; }
        public string[] ValidationMessages { get; set; }
    }

    public class Result
    {
        public bool Success { get; set; }
        public string Error { get; set; }
    }
    public class ResponseModel<T>
    {
        public T Data { get; set; }
        public Result Result { get; set; }

        /// <summary>
        /// Starts as a failed result with empty error text, so an envelope built with no data never
        /// reads as a success.
        /// </summary>
        public ResponseModel()
        {
            this.Data = default(T);
            this.Result = new Result { Success = false, Error = String.Empty };
        }
        public ResponseModel(T model, Result result)
        {
            this.Data = model;
            this.Result = result;
        }

        public ResponseModel(string errorMessage)
        {
            this.Data = default(T);
            this.Result = new Result { Success = false, Error = errorMessage };
        }

    }
}
