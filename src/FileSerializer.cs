using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


namespace Assets
{
    public sealed class FileSerializer : IDisposable
    {
        public enum Direction
        {
            In, Out
        }

        private Stream _stream;
        private BinaryFormatter _serializer;
        public CryptoStream _overlayStream;
        public ICryptoTransform _transform;

        public FileSerializer(String filename, Direction dir)
        {
            _serializer = new BinaryFormatter();

            switch (dir)
            {
                case Direction.In:
                    _stream = new FileStream(filename, FileMode.Open);
                    _transform = GetDecryptionMethod();
                    _overlayStream = new CryptoStream(_stream, _transform, CryptoStreamMode.Read);
                    break;
                case Direction.Out:
                    _stream = new FileStream(filename, FileMode.Create);
                    _transform = GetEncryptionMethod();
                    _overlayStream = new CryptoStream(_stream, _transform, CryptoStreamMode.Write);
                    break;
            }
        }


        private ICryptoTransform GetEncryptionMethod()
        {
            var encrypt = Aes.Create();
            encrypt.Key = GetEncryptionKey();
            _stream.Write(encrypt.IV, 0, encrypt.IV.Length);
            return encrypt.CreateEncryptor();
        }
        private ICryptoTransform GetDecryptionMethod()
        {
            var encrypt = Aes.Create();
            encrypt.Key = GetEncryptionKey();
            var iv = new Byte[encrypt.IV.Length];
            _stream.Read(iv, 0, iv.Length);
            encrypt.IV = iv;
            return encrypt.CreateDecryptor();
        }

        private Byte[] GetEncryptionKey()
        {
            UInt32[] rawKey = new UInt32[] { 0x11111111, 0x22222222, 0x33333333, 0x44444444 };
            Byte[] key = new Byte[sizeof(UInt32) * 4];
            Buffer.BlockCopy(rawKey, 0, key, 0, sizeof(UInt32) * 4);
            return key;
        }
        
        public void Dispose()
        {
            _overlayStream.Dispose();
            _stream.Dispose();
            _transform.Dispose();
        }
        
        public void Write(object obj)
        {
            _serializer.Serialize(_overlayStream, obj);
        }
        
        public T Read<T>()
        {
            return (T)_serializer.Deserialize(_overlayStream);
        }
    }
}
