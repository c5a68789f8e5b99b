using System.IO;

namespace ExtUtility
{
	public static class CRC_Asm
	{
		/// <summary>
		/// Ключ конфигурации: CRC-32 всех байтов файла
		/// </summary>
		public static int GetKeyFromFile(string path)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in File.ReadAllBytes(path))
			{
				crc ^= b;
				for (int i = 0; i < 8; i++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return (int)~crc;
		}
	}
}
