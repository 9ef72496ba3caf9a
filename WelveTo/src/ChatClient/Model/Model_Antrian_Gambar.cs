/*
 * Holds one image transfer's string payload, byte payload and routing codes, and turns the string
 * payload into numbered, tagged packets. getPaketBuffer splits BufferAsli into 10000-character
 * pieces with splitStringkeArray. It then wraps each piece in an IMG envelope carrying the last
 * index, the piece index, SourceID, TujuanID, KodeIMG, KodeGrup and KodeCompany.
 */
namespace ChatClient.Model
{
    class Model_Antrian_Gambar
    {
        public string BufferAsli;
        public string KodeIMG;
        public string SourceID;
        public string TujuanID;
        public string KodeGrup;
        public string KodeCompany;
        public byte[] BufferByte;

        #region GETT DATAAAA
        public byte[] getBufferTotalByte()
        {
            return BufferByte;
        }

        public string getBufferTotal()
        {
            return BufferAsli;
        }

        public string getKodeIMG()
        {
            return KodeIMG;
        }

        public string getSourceID()
        {
            return SourceID;
        }

        public string getTujuanID()
        {
            return TujuanID;
        }

        public string getKodeGrup()
        {
            return KodeGrup;
        }

        public string getKodeCompany()
        {
            return KodeCompany;
        }


        public string[] getPaketBuffer()
        {
            // A null or empty BufferAsli makes the split throw ArgumentException.
            string[] pecahan = splitStringkeArray(BufferAsli, 10000);
            for (int i = 0; i < pecahan.Length; i++)
            {
                // The number after <IMG> is the last index, not the count: three pieces carry 2,
                // and <in> runs from 0 to 2. Field values are inserted as they are.
                pecahan[i] = "<STARTIMG><IMG>" + (pecahan.Length - 1) + "<in>" + i + "</in><id_asal>" + SourceID + "</id_asal>"
                                    + "<id_tujuan>" + TujuanID + "</id_tujuan>"
                                    + "<kode_img>" + KodeIMG + "</kode_img>"
                                    + "<grup>" + KodeGrup + "</grup>"
                                    + "<com>" + KodeCompany + "</com>"
                                    + "<data>" + pecahan[i] + "</data></IMG>";
            }
            return pecahan;
        }

        public string[] splitStringkeArray(string value, int chunkSize)
        {
            if (string.IsNullOrEmpty(value)) throw new System.ArgumentException("The string cannot be null.");
            if (chunkSize < 1) throw new System.ArgumentException("The chunk size should be equal or greater than one.");

            var lastItemLength = 0;
            // For a 25000-character value DivRem gives 2 with remainder 5000, so there are 3
            // pieces of 10000, 10000 and 5000. For exactly 20000 characters it gives 2 with
            // remainder 0, so there are 2 pieces and the last is a full 10000.
            var numberOfChunks = System.Math.DivRem(value.Length, chunkSize, out lastItemLength);
            var returnSize = (lastItemLength > 0) ? (numberOfChunks + 1) : numberOfChunks;
            var returnValue = new string[returnSize];
            var cnt = 0;
            // The post-increment uses the old cnt for the offset, so the loop ends with cnt at
            // returnSize - 1, the slot for the final piece.
            while (cnt < returnSize - 1)
                returnValue[cnt] = value.Substring((cnt++) * chunkSize, chunkSize);

            var remainedCharactersCount = (lastItemLength > 0) ? lastItemLength : chunkSize;
            returnValue[cnt] = value.Substring(cnt * chunkSize, remainedCharactersCount);

            return returnValue;
        }
        #endregion
    }
}
