/*
 * Holds an installation outcome code, starting as Success (0), set to Failure (1) or Abort (2) by
 * its methods.
 */
namespace Setup.Core
{
    public class InstallationResult
    {
        public InstallationResult()
        {
            Result = Success;
        }

        public void Aborted()
        {
            Result = Abort;
        }

        public void Fail()
        {
            Result = Failure;
        }

        public int Result { get; set; }

        public const int Success = 0;
        public const int Failure = 1;
        public const int Abort = 2;
    }
}
