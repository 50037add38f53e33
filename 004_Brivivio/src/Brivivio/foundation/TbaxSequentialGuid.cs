/*
 * Keeps a GUID that is advanced in place by treating its sixteen bytes as one counter, starting
 * from a random GUID or a given one.
 */
using System;

namespace Brivivio.foundation
{
    public class TbaxSequentialGUID
    {

        private static int[] SqlOrderMap
		{

			get
			{
				if (sqlOrderMap == null)
				{
					sqlOrderMap = new int[] {3, 2, 1, 0, 5, 4, 7, 6, 9, 8, 15, 14, 13, 12, 11, 10};
				}
				return sqlOrderMap;
			}
		}

        private static int[] sqlOrderMap;

        private System.Guid currentGuid;
        public System.Guid CurrentGuid
        {
            get
            {
                return currentGuid;
            }
        }

        public TbaxSequentialGUID()
        {
            currentGuid = Guid.NewGuid();
        }

        public TbaxSequentialGUID(Guid previousGuid)
        {
            this.currentGuid = previousGuid;
        }


        /// <summary>
        /// Mutates and returns the same instance; bytes are incremented in SqlOrderMap order.
        /// </summary>
        public static TbaxSequentialGUID operator ++(TbaxSequentialGUID aTbaxSequentialGuid)
        {

            byte[] guid = aTbaxSequentialGuid.currentGuid.ToByteArray();

            for (int i = 0; i < 16; i++)
            {

                int mappedIndex = TbaxSequentialGUID.SqlOrderMap[i];

                guid[mappedIndex]++;
                // A byte that wraps from 255 to 0 carries into the next mapped byte: if byte 3 is
                // 255 it becomes 0 and byte 2 is incremented; if all sixteen are 255, all become
                // 0.
                if (guid[mappedIndex] != 0)
                {
                    break;
                }
            }

            aTbaxSequentialGuid.currentGuid = new Guid(guid);

            return aTbaxSequentialGuid;
        }
    }
}
