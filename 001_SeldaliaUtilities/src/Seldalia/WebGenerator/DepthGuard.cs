using System;
using System.Collections.Generic;

namespace Seldalia.WebGenerator
{
    /// <summary>
    /// Tracks a nesting depth and the tokens entered so far, and throws once more than the limit
    /// are open at once.
    /// </summary>
    public class DepthGuard
    {
        private int _limit;
        private int _depth;
        private readonly Stack<string> _tokens;

        public DepthGuard(int limit)
        {
            _limit = limit;
            _tokens = new();
        }

        public DepthGuardHandler Enter(string token) => new(this, token);

        void EnterInternal(string token)
        {
            _depth++;
            _tokens.Push(token);
            
            // Depth and token are pushed before the check, so the message shows the token that
            // went over; they are popped again before the throw, as the handler that threw is never
            // disposed.
            if (_depth <= _limit) return;
            var message = $"Depth limit of {_limit} exceeded. \n Current stack: {string.Join(" -> ", _tokens)}";
            ExitInternal();
            throw new InvalidOperationException(message);
        }

        void ExitInternal()
        {
            _depth--;
            _tokens.Pop();
        }

        public class DepthGuardHandler : IDisposable
        {
            private readonly DepthGuard _depthGuard;

            public DepthGuardHandler(DepthGuard depthGuard, string token)
            {
                _depthGuard = depthGuard;
                _depthGuard.EnterInternal(token);
            }

            /// <summary>
            /// Each handler must be disposed exactly once, or depth and tokens drift from the real
            /// nesting.
            /// </summary>
            public void Dispose() => _depthGuard.ExitInternal();
        }
    }
}
