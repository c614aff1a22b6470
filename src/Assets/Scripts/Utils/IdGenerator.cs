using System.Collections.Generic;


namespace Assets.Scripts.Utils
{
    public static class IdGenerator
    {
        /// <summary>
        /// Generates ids in range minId and max int32 value while keeping ids order so that
        /// first id is minId and last id is minId + (reservedIds.Count - 1).
        /// All reserved ids are kept, not generated.
        /// </summary>
        /// <param name="reservedIds">ids that were generated and are reserved</param>
        /// <param name="minId">
        /// First id (id 0 is unused by the RouteSplitter, that's why it is not default min id)
        /// </param>
        public static int GenerateId(List<int> reservedIds, int minId = 1)
        {
            // Among N reserved ids, at least one of minId..minId+N is free. So N flags suffice,
            // and ids outside that window or duplicated cannot change the result.
            int reservedCount = reservedIds.Count;
            bool[] generatedIds = new bool[reservedCount];

            // mark all reserved ids
            for (int i = 0; i < reservedCount; i++)
            {
                int id = reservedIds[i];
                int idIndex = id - minId;
                if (idIndex >= 0 && idIndex < reservedCount)
                {
                    generatedIds[idIndex] = true;
                }
            }

            // find first unoccupied id
            for (int i = 0; i < reservedCount; i++)
            {
                if (!generatedIds[i])
                {
                    // For example, reserved {1, 2, 4} with minId 1 marks [true, true, false] and
                    // returns 3.
                    return i + minId;
                }
            }
            // Reached when minId..minId+N-1 are all taken; an empty list returns minId.
            return reservedCount + minId;
        }

    }

}
