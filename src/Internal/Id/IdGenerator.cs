/*
 * Hands out increasing numeric ids as decimal strings, with separate counters for service,
 * transaction and device ids. Each counter starts at 1 plus a random non-negative int, so ids
 * differ between runs. An IdType outside these three returns null and leaves all counters
 * unchanged.
 */
using System;

namespace Ixdara.Vim.Internal.Id
{
	internal static class IdGenerator
	{
		private const int MaxValue = 2147483647; // Integer.MAX_VALUE (2^31-1)

		private static readonly Random rand = new Random();

		private static int serviceId = 1 + RandomInt();

		private static int transactionId = 1 + RandomInt();

		private static int deviceId = 1 + RandomInt();

		public static string NextId(IdType type)
		{
			if (type == IdType.Service)
			{
				serviceId = GenerateNextId(serviceId);
				return ToString(serviceId);
			}
			else if (type == IdType.Transaction)
			{
				transactionId = GenerateNextId(transactionId);
				return transactionId.ToString();
			}
			else if (type == IdType.Device)
			{
				deviceId = GenerateNextId(deviceId);
				return deviceId.ToString();
			}
			return null;
		}

		private static string ToString(int id)
		{
			return Convert.ToString(id);
		}

		public static int GenerateNextId(int id)
		{
			// Increments and then takes the remainder, so the counter wraps to zero: 2147483646
			// becomes 2147483647, and 2147483647 % MaxValue gives 0.
			return (id = id + 1) % MaxValue;
		}

		private static int RandomInt()
		{
			return rand.Next();
		}
	}
}
