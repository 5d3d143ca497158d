/*
 * Retries an action until one attempt finishes without throwing or the try count runs out, and
 * reports the outcome as an OpResult instead of throwing. The synchronous entry point runs the
 * async loop on a thread-pool task and blocks on its result. The async loop starts each attempt
 * with Task.Run, collects every failure and waits between attempts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DentalConfig.Utils
{
    public class DelegateHelper
    {
        public static OpResult ExecuteActionUntilCompleteOrTriesExceeded(Action action, string id, int maxTries = 5, int sleepMsBeforeRetry = 200)
        {
            // Run from other thread to fix deadlock issue using async/await 
            OpResult opResult = null;

            try
            {
                // A failure inside the task reaches here wrapped by .Result, and it is returned as
                // an error carrying the id.
                opResult = Task.Run(async () => await ExecuteActionUntilCompleteOrTriesExceededAsync(action, id, maxTries, sleepMsBeforeRetry)).Result;
            }
            catch (Exception exc)
            {
                return OpResult.FromError(new Exception(string.Format("Async action execution failed:{0}", id), exc));
            }

            return opResult;
        }

        public static async Task<OpResult> ExecuteActionUntilCompleteOrTriesExceededAsync(Action action, string id,
            int maxTries = 5, int sleepMsBeforeRetry = 200)
        {
            var tries = 0;
            var success = false;
            var exceptions = new List<Exception>();
            // With maxTries of 0 or less, no attempt runs and the result is an error with an empty
            // AggregateException.
            while (!success && tries < maxTries)
            {
                try
                {
                    var task = Task.Run(action);
                    await task;
                    success = true;
                }
                catch (Exception exc)
                {
                    tries++;
                    exceptions.Add(exc);
                }

                // The delay also follows the last failed attempt. With maxTries 3 and every
                // attempt failing, there are three attempts, three collected exceptions and three
                // delays before the error is returned.
                if (!success)
                {
                    //wait for a while before attempting again
                    await Task.Delay(sleepMsBeforeRetry);
                }
            }

            return !success
                ? OpResult.FromError(new AggregateException(string.Format("Could not execute action: {0}", id), exceptions))
                : OpResult.FromSuccess();
        }


    }
}
