/*
 * Holds a byte array that is read in sequence as big-endian integers and zero-terminated UTF-8
 * strings, and builds a new array through a separate write buffer. Reads consume Data from the
 * mSeek cursor. Writes only append to mWriteBuffer, and commit replaces Data with the buffer
 * contents, after which saveFile can write Data to disk. Signed values are stored unsigned by
 * adding a fixed offset for each width.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace MelbeFen.File
{
    public class BinaryData
    {
        public byte[] Data { get; set; }
        /// <summary>
        /// Read cursor into Data. Every read method advances it, and no method here resets it.
        /// </summary>
        int mSeek = 0;

        public int ByteSize
        {
            get
            {
                if (Data != null)
                {
                    return Data.Length;
                }
                return 0;
            }
        }
        public bool IsEOF
        {
            get { return (mSeek >= Data.Length); }
        }

        public BinaryData()
        {

        }
        /// <summary>
        /// When the file is missing, Data stays null and ByteSize reports 0.
        /// </summary>
        public BinaryData(string path)
        {
            if (System.IO.File.Exists(path))
            {
                var reader = new BinaryReader(new FileStream(path,FileMode.Open,FileAccess.Read));
                
                Data = reader.ReadBytes((int)reader.BaseStream.Length);
                reader.Close();
            }
            else
            {
                UnityEngine.Debug.Log("File not found: " + path);
            }
        }
        /// <summary>
        /// Stored byte minus 127, undoing the 127 the writer adds: -5 is stored as 122 and read
        /// back as 122 - 128 + 1 = -5.
        /// </summary>
        public int readSigned1byte() { return (readUnSigned1byte() - (1 << 7) + 1); }
        public int readUnSigned1byte() { return (Data[mSeek++]); }

        
        /// <summary>
        /// Subtracts 2047, the offset writeSigned2byte adds, so a value of 100 is stored as 2147.
        /// </summary>
        public int readSigned2byte() { return (readUnSigned2byte() - (1 << 11) + 1); }
        /// <summary>
        /// High byte first: the bytes 0x08, 0x63 give 2048 + 99 = 2147.
        /// </summary>
        public int readUnSigned2byte() { return ((Data[mSeek++] << 8) + (Data[mSeek++])); }

        public int readSigned4byte() { return (readUnSigned4byte() - (1 << 27) + 1); }
        public int readUnSigned4byte() { return ((Data[mSeek++] << 24) + (Data[mSeek++] << 16) + (Data[mSeek++] << 8) + (Data[mSeek++])); }
        /// <summary>
        /// Consumes bytes up to and including the zero terminator and decodes the bytes before it
        /// as UTF-8. With no terminator it runs past the end of Data, and the array index throws.
        /// </summary>
        public string readString()
        {
            List<byte> bytes = new List<byte>();
            while (true)
            {
                byte val = (byte)readUnSigned1byte();
                if (val == 0) break;
                bytes.Add(val);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public void writeSigned1byte(int value) { writeUnSigned1byte(value + (1 << 7) - 1); }
        public void writeUnSigned1byte(int value) { mWriteBuffer.Add((byte)value); }
        

        public void writeSigned2byte(int value) { writeUnSigned2byte(value + (1 << 11) - 1); }
        public void writeUnSigned2byte(int value) { mWriteBuffer.Add((byte)((0xFF00 & value) >> 8)); mWriteBuffer.Add((byte)((0xFF & value))); }

        public void writeSigned4byte(int value) { writeUnSigned4byte(value + (1 << 27) - 1); }
        public void writeUnSigned4byte(int value) { mWriteBuffer.Add((byte)((0xFF000000 & value) >> 24)); mWriteBuffer.Add((byte)((0xFF0000 & value) >> 16)); mWriteBuffer.Add((byte)((0xFF00 & value) >> 8)); mWriteBuffer.Add((byte)((0xFF & value))); }
        public void writeString(string str)
        {
            byte[] byteStr = Encoding.UTF8.GetBytes(str);
            foreach(byte b in byteStr)
            {
                writeUnSigned1byte(b);
            }
            // readString stops at this zero byte, so a string containing a zero byte reads back
            // cut short.
            writeUnSigned1byte(0);
        }

        private List<byte> mWriteBuffer = new List<byte>();
        /// <summary>
        /// Moves everything written so far into Data, replacing its previous contents, and empties
        /// the buffer for the next sequence of writes.
        /// </summary>
        public void commit()
        {
            Data = mWriteBuffer.ToArray();
            mWriteBuffer.Clear();
        }
        public void saveFile(string path)
        {
            var writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write));

            // Closed even when Write throws, so the file is not left open and locked.
            try
            {
                writer.Write(Data);
            }
            finally
            {
                writer.Close();
            }
        }
    }
}
