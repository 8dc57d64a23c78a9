/*
 * Pairs a data buffer with its block index and a hash computed when the block is created, and can
 * later recheck the buffer against that stored hash.
 */
using System;
using System.Security.Cryptography;

namespace Prinonia.Core.Firmware
{
    public class MemoryBlock : MemoryBlockMetadata
    {
        /// <summary>
        /// Held by reference, not copied. A later change to the caller's buffer makes Validate
        /// return false.
        /// </summary>
        public byte[] Data { get; set; }
        
        protected MemoryBlock(int index, byte[] data, byte[] md5) : base(index, md5)
        {
            Data = data;
        }

        /// <summary>
        /// Works with any hash algorithm. The hash is copied into a new array before it is passed
        /// to the base.
        /// </summary>
        public static MemoryBlock Create(int index, byte[] data, HashAlgorithm hashAlgo)
        {
            hashAlgo.Initialize();
            hashAlgo.ComputeHash(data);
            byte[] md5 = new byte[hashAlgo.Hash.Length];
            Array.Copy(hashAlgo.Hash, md5, hashAlgo.Hash.Length);
            return new MemoryBlock(index, data, md5);
        }

        public static MemoryBlock Create(int index, byte[] data)
        {
            return MemoryBlock.Create(index, data, MD5.Create());
        }

        public bool Validate(HashAlgorithm hashAlgo)
        {
            hashAlgo.Initialize();
            hashAlgo.ComputeHash(this.Data);
            // False when no checksum is stored or the lengths differ, e.g. an MD5 block checked
            // with SHA-1.
            bool result = this.MD5Checksum != null && hashAlgo.Hash.Length == this.MD5Checksum.Length;
            if (result)
            {
                for (int i = 0; i < this.MD5Checksum.Length; i++)
                {
                    if (hashAlgo.Hash[i] != this.MD5Checksum[i])
                    {
                        result = false;
                    }
                }
            }
            return result;
        }
    }
}
