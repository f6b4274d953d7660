/*
 * Classifies FTP replies; the values 1 to 5 line up with the first digit of FTP reply codes, and
 * None is 0.
 */
namespace Jaltalia.Net;

public enum FtpResponseType
{
	None,
	PositivePreliminary,
	PositiveCompletion,
	PositiveIntermediate,
	TransientNegativeCompletion,
	PermanentNegativeCompletion
}
