/*
 * Encodes a 307,200-byte buffer, treated as 480 rows of 640 bytes, in two passes. The first pass
 * writes a marker stream: 255 for a row equal to the row above, otherwise 0 followed by the raw
 * row. CompressBinaryFile then keeps each 255 marker and replaces each raw row with the run-length
 * records from CompressLineModified.
 */
using System;
using System.IO;
using System.Linq;

namespace QrDisplayFree.Class
{
    public class ImageCompressor
    {
        /// <summary>
        /// Reads the whole file and returns the encoded bytes; no file is written. Throws unless
        /// the file is exactly 307,200 bytes (480 × 640).
        /// </summary>
        public byte[] CompressAndSaveImage(string filePath)
        {
            Byte[] bytes = File.ReadAllBytes(filePath);
            if (bytes.Length != 307200)
            {
                throw new Exception("Invalid data size");
            }

            MemoryStream imgStream = new MemoryStream();

            byte[] prevLine = null;
            int totalLines = 0;
            int sameStreaks = 0;

            // The first row always gets marker 0 because prevLine is still null; for example,
            // three identical rows give 0 plus the row, then 255, then 255.
            for (int i = 0; i <= 479; i++)
            {
                byte[] line = new byte[640];
                Array.Copy(bytes, i * 640, line, 0, 640);
                if (prevLine != null && AreArraysEqual(prevLine, line))
                {
                    imgStream.WriteByte(255);
                    sameStreaks++;
                }
                else
                {
                    imgStream.WriteByte(0);
                    imgStream.Write(line, 0, line.Length);
                    totalLines++;
                }
                prevLine = line;
            }
            return CompressBinaryFile(imgStream);
        }
        /// <summary>
        /// Same encoding as the file overload, applied directly to a 307,200-byte buffer.
        /// </summary>
        public byte[] CompressAndSaveImage(byte[] data)
        {
            if (data.Length != 307200)
            {
                throw new Exception("Invalid data size");
            }

            MemoryStream imgStream = new MemoryStream();

            byte[] prevLine = null;
            int totalLines = 0;
            int sameStreaks = 0;

            for (int i = 0; i <= 479; i++)
            {
                byte[] line = new byte[640];
                Array.Copy(data, i * 640, line, 0, 640);
                if (prevLine != null && AreArraysEqual(prevLine, line))
                {
                    imgStream.WriteByte(255);
                    sameStreaks++;
                }
                else
                {
                    imgStream.WriteByte(0);
                    imgStream.Write(line, 0, line.Length);
                    totalLines++;
                }
                prevLine = line;
            }
            return CompressBinaryFile(imgStream);
        }
        /// <summary>
        /// Compares element by element; arrays of different lengths are unequal.
        /// </summary>
        public bool AreArraysEqual(byte[] arr1, byte[] arr2)
        {
            if (arr1.Length != arr2.Length)
            {
                return false;
            }

            for (int i = 0; i < arr1.Length; i++)
            {
                if (arr1[i] != arr2[i])
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Reads a marker file. After a 0 it takes the next 640 bytes as a row and writes 0 plus
        /// the row's run-length form. A 255 is copied only once a row has been seen, and any other
        /// marker byte is dropped. If fewer than 640 bytes remain, ReadBytes returns the shorter
        /// tail.
        /// </summary>
        public byte[] CompressBinaryFile(string filePath)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader binReader = new BinaryReader(fileStream))
                {
                    MemoryStream compressedBinStream = new MemoryStream();
                    byte[] prevLine = null;

                    while (binReader.BaseStream.Position != binReader.BaseStream.Length)
                    {
                        byte prefix = binReader.ReadByte();

                        if (prefix == 0)
                        {
                            byte[] lineData = binReader.ReadBytes(640);
                            byte[] compressedLineData = CompressLineModified(lineData);

                            compressedBinStream.WriteByte(0);
                            compressedBinStream.Write(compressedLineData, 0, compressedLineData.Length);

                            prevLine = lineData;
                        }
                        else if (prefix == 255 && prevLine != null)
                        {
                            compressedBinStream.WriteByte(255);
                        }
                    }

                    return compressedBinStream.ToArray();
                }
            }
        }


        /// <summary>
        /// Same decoding as the file overload, run over the in-memory marker stream built by
        /// CompressAndSaveImage.
        /// </summary>
        public byte[] CompressBinaryFile(MemoryStream markerStream)
        {

            using (BinaryReader binReader = new BinaryReader(markerStream))
            {
                // Rewinds because the first pass leaves the position at the end; disposing the
                // reader also closes markerStream, so the caller cannot reuse it.
                binReader.BaseStream.Position = 0;
                MemoryStream compressedBinStream = new MemoryStream();
                byte[] prevLine = null;

                while (binReader.BaseStream.Position != binReader.BaseStream.Length)
                {
                    byte prefix = binReader.ReadByte();

                    if (prefix == 0)
                    {
                        byte[] lineData = binReader.ReadBytes(640);
                        byte[] compressedLineData = CompressLineModified(lineData);

                        compressedBinStream.WriteByte(0);
                        compressedBinStream.Write(compressedLineData, 0, compressedLineData.Length);

                        prevLine = lineData;
                    }
                    else if (prefix == 255 && prevLine != null)
                    {
                        compressedBinStream.WriteByte(255);
                    }
                }

                return compressedBinStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the row as two-byte values and writes one 3-byte record (byte, byte, count) per
        /// run. Counts cap at 255: when a run reaches 256, a record with 255 is written and the
        /// 256th value starts a new run at 1. A 640-byte row of one repeated pair is 320 values and
        /// encodes as (c,255) then (c,65). A row with no adjacent repeats gives 320 records, 960
        /// bytes.
        /// </summary>
        public byte[] CompressLineModified(byte[] lineData)
        {
            MemoryStream compressedStream = new MemoryStream();
            int index = 0;

            while (index < lineData.Length)
            {
                // Requires an even length, since index + 1 is read for every value.
                byte[] color = new byte[] { lineData[index], lineData[index + 1] };
                int count = 1;
                index += 2;

                while (index < lineData.Length && lineData[index] == color[0] && lineData[index + 1] == color[1])
                {
                    count++;
                    index += 2;

                    if (count == 256)
                    {
                        compressedStream.Write(color, 0, 2);
                        compressedStream.WriteByte(255);
                        count = 1;
                    }
                }

                compressedStream.Write(color, 0, 2);
                compressedStream.WriteByte((byte)count);
            }

            return compressedStream.ToArray();
        }

    }

}
