using System;

namespace Scout.Common14.Pipe.Endpoint
{
    /// <summary>
    /// What a destination answers for a file: whitelisted (done), or an exception (to retry).
    /// </summary>
    public class FileDigestResult
    {
        public string Message { get; set; }

        public FileDigestResult(string message)
        {
            Message = message;
        }
    }

    public class WhitelistResult : FileDigestResult
    {
        public WhitelistResult(string message) : base(message)
        {
        }
    }

    public class FileDigestException : FileDigestResult
    {
        public Exception Exception { get; set; }

        public FileDigestException(string message, Exception exception) : base(message)
        {
            Exception = exception;
        }
    }

    /// <summary>
    /// What a destination answers for a file given up on after repeated failures.
    /// </summary>
    public class FileBlacklistResult : FileDigestResult
    {
        public FileBlacklistResult(string message) : base(message)
        {
        }
    }

    public class BlacklistSuccessResult : FileBlacklistResult
    {
        public BlacklistSuccessResult(string message) : base(message)
        {
        }
    }

    public class BlacklistErrorResult : FileBlacklistResult
    {
        public Exception Exception { get; set; }

        public BlacklistErrorResult(string message, Exception exception) : base(message)
        {
            Exception = exception;
        }
    }
}
