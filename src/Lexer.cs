using System;
using System.Collections.Generic;
using System.Text;
using Belmeto.CommandLine.Utils;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Splits a command line into tokens by the enabled option styles: "/name" (Windows), "-n"
    /// (ShortUnix), "--name" (LongUnix), "+n" (Plus), "-abc" as a, b and c (Group), "@file"
    /// (File) and a bare "--" that ends the options. An assignment character after an option
    /// name, or at the start of an item, is an assignment; everything else is a value.
    /// </summary>
    internal class Lexer
    {
        private readonly char[] _assignmentCharacters;
        private readonly char[] _escapeCharacters;
        private readonly InputReader _input;
        private readonly char[] _quotations;

        /// <summary>The names of a group, such as "-abc", that are still to be returned.</summary>
        private readonly Queue<Token> _pending = new Queue<Token>();

        /// <summary>Set after an assignment character that a value follows directly.</summary>
        private bool _valueExpected;

        public Lexer(InputReader input, char[] escapeCharacters, char[] quotations, char[] assignmentCharacters)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            _input = input;
            _escapeCharacters = escapeCharacters ?? new char[0];
            _quotations = quotations ?? new char[0];
            _assignmentCharacters = assignmentCharacters ?? new char[0];
        }

        /// <summary>
        /// Gets or sets the option styles that are read as options; with none, everything is a
        /// value. A new lexer reads the default styles of <see cref="CommandLineManagerAttribute"/>.
        /// </summary>
        public OptionStyles EnabledOptionStyles { get; set; } = CommandLineManagerAttribute.DefaultEnabledOptionStyles;

        /// <summary>
        /// A lexer with the same settings and styles that reads this lexer's input from its start
        /// in <paramref name="input"/>.
        /// </summary>
        public Lexer Clone(InputReader input)
        {
            input.Load(_input.Text);
            return new Lexer(input, _escapeCharacters, _quotations, _assignmentCharacters)
            {
                EnabledOptionStyles = EnabledOptionStyles
            };
        }

        /// <summary>
        /// The next token, or null at the end of the input.
        /// </summary>
        /// <exception cref="MissingClosingQuoteException">A quote is not closed; the input is read to its end.</exception>
        /// <exception cref="MissingOptionNameException">An option prefix has no name; the item is skipped.</exception>
        public Token GetNextToken()
        {
            if (_pending.Count > 0)
                return _pending.Dequeue();
            if (_valueExpected)
            {
                _valueExpected = false;
                return ReadValue();
            }
            SkipBlanks();
            int c = _input.Peek();
            if (c == -1)
                return null;
            if (EnabledOptionStyles == OptionStyles.None)
                return ReadValue();

            if (IsAny(_assignmentCharacters, c))
            {
                _input.Read();
                _valueExpected = !IsBlankOrEnd(_input.Peek());
                return new AssignmentToken((char) c);
            }
            if (c == '-' && PeekAt(1) == '-' && (EnabledOptionStyles & (OptionStyles.ShortUnix | OptionStyles.LongUnix)) != 0)
            {
                if (IsBlankOrEnd(PeekAt(2)))
                {
                    _input.Position += 2;
                    return new EndToken("--");
                }
                if (IsEnabled(OptionStyles.LongUnix))
                    return ReadOptionName("--", OptionStyles.LongUnix);
            }
            else if (c == '-' && IsEnabled(OptionStyles.ShortUnix))
                return ReadOptionName("-", OptionStyles.ShortUnix);
            else if (c == '/' && IsEnabled(OptionStyles.Windows))
                return ReadOptionName("/", OptionStyles.Windows);
            else if (c == '+' && IsEnabled(OptionStyles.Plus))
                return ReadOptionName("+", OptionStyles.Plus);
            else if (c == '@' && IsEnabled(OptionStyles.File))
            {
                int start = _input.Position;
                SkipItem();
                return new OptionFileToken(_input.Text.Substring(start, _input.Position - start));
            }
            return ReadValue();
        }

        /// <summary>
        /// The next item as a value, whatever the styles, or null at the end of the input.
        /// </summary>
        public ValueToken GetNextValueToken()
        {
            _pending.Clear();
            _valueExpected = false;
            SkipBlanks();
            return _input.Peek() == -1 ? null : ReadValue();
        }

        public void LoadState((int Position, bool ValueExpected, Token[] Pending) state)
        {
            _input.Position = state.Position;
            _valueExpected = state.ValueExpected;
            _pending.Clear();
            foreach (var token in state.Pending)
                _pending.Enqueue(token);
        }

        public (int Position, bool ValueExpected, Token[] Pending) SaveState()
        {
            return (_input.Position, _valueExpected, _pending.ToArray());
        }

        private static bool IsAny(char[] characters, int c)
        {
            return c != -1 && Array.IndexOf(characters, (char) c) >= 0;
        }

        private static bool IsBlankOrEnd(int c)
        {
            return c == -1 || char.IsWhiteSpace((char) c);
        }

        private bool IsEnabled(OptionStyles style)
        {
            return OptionStyleManager.IsAllEnabled(EnabledOptionStyles, style);
        }

        private int PeekAt(int offset)
        {
            int index = _input.Position + offset;
            return index < _input.Text.Length ? _input.Text[index] : -1;
        }

        /// <summary>
        /// Reads the name up to a blank or an assignment character. With the Group style, a
        /// short or Plus name gives one token a letter.
        /// </summary>
        private Token ReadOptionName(string prefix, OptionStyles style)
        {
            int start = _input.Position;
            _input.Position += prefix.Length;
            var name = new StringBuilder();
            while (!IsBlankOrEnd(_input.Peek()) && !IsAny(_assignmentCharacters, _input.Peek()))
                name.Append((char) _input.Read());
            if (name.Length == 0)
            {
                SkipItem();
                throw new MissingOptionNameException(string.Format("Option name missing after \"{0}\"", prefix));
            }
            if ((style == OptionStyles.ShortUnix || style == OptionStyles.Plus) && IsEnabled(OptionStyles.Group))
            {
                foreach (char letter in name.ToString())
                    _pending.Enqueue(new OptionNameToken(prefix + letter, letter.ToString(), style));
                return _pending.Dequeue();
            }
            return new OptionNameToken(_input.Text.Substring(start, _input.Position - start), name.ToString(), style);
        }

        /// <summary>
        /// Reads up to the next blank outside quotes. Inside quotes, an escape character makes a
        /// following quote or escape character literal.
        /// </summary>
        private ValueToken ReadValue()
        {
            int start = _input.Position;
            var value = new StringBuilder();
            while (!IsBlankOrEnd(_input.Peek()))
            {
                int c = _input.Read();
                if (!IsAny(_quotations, c))
                {
                    value.Append((char) c);
                    continue;
                }
                int quote = c;
                while ((c = _input.Read()) != quote)
                {
                    if (c == -1)
                        throw new MissingClosingQuoteException(string.Format("Missing closing quote in {0}", _input.Text.Substring(start)));
                    if (IsAny(_escapeCharacters, c) && (IsAny(_quotations, _input.Peek()) || IsAny(_escapeCharacters, _input.Peek())))
                        c = _input.Read();
                    value.Append((char) c);
                }
            }
            return new ValueToken(_input.Text.Substring(start, _input.Position - start), value.ToString());
        }

        private void SkipBlanks()
        {
            while (_input.Peek() != -1 && char.IsWhiteSpace((char) _input.Peek()))
                _input.Read();
        }

        private void SkipItem()
        {
            while (!IsBlankOrEnd(_input.Peek()))
                _input.Read();
        }
    }
}
