using System.Collections.Generic;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// The lexers that a parse reads from, the innermost on top, and the parser's one-token
    /// lookahead.
    /// </summary>
    internal class LexerStack
    {
        private readonly Stack<Lexer> _lexers = new Stack<Lexer>();

        /// <param name="errors">The errors of the previous parse, null on a first parse; the stack reports none of its own.</param>
        public LexerStack(Errors errors)
        {
        }

        /// <summary>Gets the lexer on top, or null when the stack is empty.</summary>
        public Lexer CurrentLexer
        {
            get { return _lexers.Count > 0 ? _lexers.Peek() : null; }
        }

        /// <summary>Gets or sets the token read ahead from the current lexer and not yet taken.</summary>
        public Token LA1Token { get; set; }

        /// <summary>Drops the current lexer; true when another remains.</summary>
        public bool Pop()
        {
            _lexers.Pop();
            return _lexers.Count > 0;
        }

        /// <param name="lexer">The lexer to read from next.</param>
        /// <param name="name">Where its input comes from; null for the command line.</param>
        public void Push(Lexer lexer, string name)
        {
            _lexers.Push(lexer);
        }
    }
}
