/*
 * Outcomes of checking a folder path's text: Success, or the failed rule.
 */
namespace Torrora.Common.Filesystem
{
    public enum PathValidationResult
    {
        Success,
        Empty,
        InvalidCharacters,
        NotRooted,
        TooLong
    }
}
