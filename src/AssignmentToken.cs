namespace Belmeto.CommandLine
{
    /// <summary>
    /// The assignment character that joins a value to its option.
    /// </summary>
    internal class AssignmentToken : Token
    {
        public AssignmentToken(char assignmentCharacter)
            : base(TokenTypes.AssignmentToken, assignmentCharacter.ToString())
        {
            AssignmentCharacter = assignmentCharacter;
        }

        public char AssignmentCharacter { get; }
    }
}
