/*
 * Declares a delegate type for handlers that take a byte buffer.
 */
namespace FireClone
{
	internal delegate int SyntaxHandler(byte[] buff);
}
