// Stands in for the 7-Zip LZMA file helper. Only TutorialManager's download path calls it and nothing starts that path; this stand-in decompresses nothing: it copies inFile to outFile as it is.
using System.IO;

public static class LZMA
{
	public static void DecompressFileLZMA(string inFile, string outFile)
	{
		File.Copy(inFile, outFile, true);
	}
}
