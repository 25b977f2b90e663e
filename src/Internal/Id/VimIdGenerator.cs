/*
 * Issues string ids from three independent process-wide counters, one per VimIdType, each seeded
 * at one plus a random non-negative int and advanced by one per call.
 */
using System;

namespace Ixdara.Vim.Internal.Id
{

    internal class VimIdGenerator
    {
        private static int serviceId = 1 + RandomInt();
        private static int transactionId = 1 + RandomInt();
        private static int deviceId = 1 + RandomInt();

        const int MAX_VALUE = int.MaxValue;

        public static string NextId(VimIdType type)
        {
            if (type == VimIdType.Service)
            {
                serviceId = GenerateNextId(serviceId);
                return ToString(serviceId);
            }
            if (type == VimIdType.Transaction)
            {
                transactionId = GenerateNextId(transactionId);
                return transactionId.ToString();
            }
            if (type == VimIdType.Device)
            {
                deviceId = GenerateNextId(deviceId);
                return deviceId.ToString();
            }
            // Any other type value yields null.
            return null;
        }

        private static string ToString(int id)
        {
            return Convert.ToString(id);
        }

        /// <summary>
        /// Wraps by modulo int.MaxValue: from 2147483646 the next id is 0.
        /// </summary>
        public static int GenerateNextId(int id)
        {
            id = (id + 1) % MAX_VALUE;
            return id;
        }

        private static int RandomInt()
        {
            return Math.Abs(new Random().Next());
        }
    }
}
