// Stands in for the synchronous Thrift runtime of the Evernote SDK (namespaces Thrift.Protocol and
// Thrift.Transport): only the members EvernoteLib calls. The EDAM clients of this stand-in call the
// in-process service directly (StandInService.cs); THttpClient carries the service address and
// the timeouts, and TBinaryProtocol is Thrift's binary encoding over the transport's buffers.
using System;
using System.IO;
using System.Text;

namespace Thrift.Transport
{
    public abstract class TTransport
    {
        public abstract int Read(byte[] buf, int off, int len);
        public abstract void Write(byte[] buf, int off, int len);
        public virtual void Flush() { }
    }

    public class TTransportException : Exception
    {
        public TTransportException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Holds the address of a service and its timeouts. What is written is kept until Flush, which
    /// makes it readable, as a reply would be.
    /// </summary>
    public class THttpClient : TTransport
    {
        MemoryStream _output = new MemoryStream();
        MemoryStream _input = new MemoryStream();

        public THttpClient(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
        public int ConnectTimeout { get; private set; }
        public int ReadTimeout { get; private set; }

        /// <summary>
        /// The timeouts are only stored in this stub and nothing reads them, while Thrift's
        /// THttpClient applies them to the HTTP request it sends.
        /// </summary>
        public void SetConnectTimeout(int timeout) { ConnectTimeout = timeout; }
        public void SetReadTimeout(int timeout) { ReadTimeout = timeout; }

        public override int Read(byte[] buf, int off, int len)
        {
            // A short read throws here, whereas Thrift's THttpClient returns the shorter count and
            // leaves it to ReadAll, which TBinaryProtocol calls, to throw at the end of the data.
            int n = _input.Read(buf, off, len);
            if (n < len)
                throw new TTransportException("Cannot read " + len + " bytes from " + Url, null);
            return n;
        }

        public override void Write(byte[] buf, int off, int len)
        {
            _output.Write(buf, off, len);
        }

        /// <summary>
        /// Flush here only turns the buffered request bytes into the bytes read next, so a reader
        /// gets back exactly what was written; Thrift's THttpClient instead posts the buffer to Url
        /// over HTTP and reads the server's reply.
        /// </summary>
        public override void Flush()
        {
            _input = new MemoryStream(_output.ToArray());
            _output = new MemoryStream();
        }
    }
}

namespace Thrift.Protocol
{
    using Thrift.Transport;

    public enum TType : byte
    {
        Stop = 0, Void = 1, Bool = 2, Byte = 3, Double = 4, I16 = 6, I32 = 8, I64 = 10,
        String = 11, Struct = 12, Map = 13, Set = 14, List = 15
    }

    public enum TMessageType : byte { Call = 1, Reply = 2, Exception = 3, Oneway = 4 }

    public struct TMessage
    {
        public TMessage(string name, TMessageType type, int seqid) : this()
        {
            Name = name; Type = type; SeqID = seqid;
        }
        public string Name { get; set; }
        public TMessageType Type { get; set; }
        public int SeqID { get; set; }
    }

    public struct TStruct
    {
        public TStruct(string name) : this() { Name = name; }
        public string Name { get; set; }
    }

    public struct TField
    {
        public TField(string name, TType type, short id) : this() { Name = name; Type = type; ID = id; }
        public string Name { get; set; }
        public TType Type { get; set; }
        public short ID { get; set; }
    }

    public struct TMap
    {
        public TMap(TType keyType, TType valueType, int count) : this() { KeyType = keyType; ValueType = valueType; Count = count; }
        public TType KeyType { get; set; }
        public TType ValueType { get; set; }
        public int Count { get; set; }
    }

    public struct TList
    {
        public TList(TType elementType, int count) : this() { ElementType = elementType; Count = count; }
        public TType ElementType { get; set; }
        public int Count { get; set; }
    }

    public struct TSet
    {
        public TSet(TType elementType, int count) : this() { ElementType = elementType; Count = count; }
        public TType ElementType { get; set; }
        public int Count { get; set; }
    }

    public abstract class TProtocol
    {
        protected TProtocol(TTransport trans)
        {
            Transport = trans;
        }

        public TTransport Transport { get; private set; }

        public abstract void WriteMessageBegin(TMessage message);
        public abstract void WriteMessageEnd();
        public abstract void WriteStructBegin(TStruct struc);
        public abstract void WriteStructEnd();
        public abstract void WriteFieldBegin(TField field);
        public abstract void WriteFieldEnd();
        public abstract void WriteFieldStop();
        public abstract void WriteMapBegin(TMap map);
        public abstract void WriteMapEnd();
        public abstract void WriteListBegin(TList list);
        public abstract void WriteListEnd();
        public abstract void WriteSetBegin(TSet set);
        public abstract void WriteSetEnd();
        public abstract void WriteBool(bool b);
        public abstract void WriteByte(byte b);
        public abstract void WriteI16(short i16);
        public abstract void WriteI32(int i32);
        public abstract void WriteI64(long i64);
        public abstract void WriteDouble(double d);
        public abstract void WriteBinary(byte[] b);

        public virtual void WriteString(string s)
        {
            WriteBinary(Encoding.UTF8.GetBytes(s));
        }

        public abstract TMessage ReadMessageBegin();
        public abstract void ReadMessageEnd();
        public abstract TStruct ReadStructBegin();
        public abstract void ReadStructEnd();
        public abstract TField ReadFieldBegin();
        public abstract void ReadFieldEnd();
        public abstract TMap ReadMapBegin();
        public abstract void ReadMapEnd();
        public abstract TList ReadListBegin();
        public abstract void ReadListEnd();
        public abstract TSet ReadSetBegin();
        public abstract void ReadSetEnd();
        public abstract bool ReadBool();
        public abstract byte ReadByte();
        public abstract short ReadI16();
        public abstract int ReadI32();
        public abstract long ReadI64();
        public abstract double ReadDouble();
        public abstract byte[] ReadBinary();

        public virtual string ReadString()
        {
            return Encoding.UTF8.GetString(ReadBinary());
        }
    }

    /// <summary>
    /// Thrift's strict binary encoding: big-endian integers, length-prefixed strings.
    /// </summary>
    public class TBinaryProtocol : TProtocol
    {
        const uint VERSION_1 = 0x80010000;

        public TBinaryProtocol(TTransport trans) : base(trans) { }

        void WriteRaw(byte[] b) { Transport.Write(b, 0, b.Length); }

        byte[] ReadRaw(int len)
        {
            byte[] b = new byte[len];
            Transport.Read(b, 0, len);
            return b;
        }

        static byte[] BigEndian(long v, int size)
        {
            byte[] b = new byte[size];
            for (int i = size - 1; i >= 0; i--, v >>= 8) b[i] = (byte)v;
            return b;
        }

        long ReadBigEndian(int size)
        {
            long v = 0;
            foreach (byte x in ReadRaw(size)) v = (v << 8) | x;
            return v;
        }

        public override void WriteMessageBegin(TMessage message)
        {
            WriteI32((int)(VERSION_1 | (uint)message.Type));
            WriteString(message.Name);
            WriteI32(message.SeqID);
        }
        /// <summary>
        /// Thrift's TBinaryProtocol leaves WriteMessageEnd empty and the generated client flushes
        /// afterwards; in this stub, ending a message also moves its bytes to the transport's read
        /// side.
        /// </summary>
        public override void WriteMessageEnd() { Transport.Flush(); }
        public override void WriteStructBegin(TStruct struc) { }
        public override void WriteStructEnd() { }
        public override void WriteFieldBegin(TField field)
        {
            WriteByte((byte)field.Type);
            WriteI16(field.ID);
        }
        public override void WriteFieldEnd() { }
        public override void WriteFieldStop() { WriteByte((byte)TType.Stop); }
        public override void WriteMapBegin(TMap map)
        {
            WriteByte((byte)map.KeyType);
            WriteByte((byte)map.ValueType);
            WriteI32(map.Count);
        }
        public override void WriteMapEnd() { }
        public override void WriteListBegin(TList list)
        {
            WriteByte((byte)list.ElementType);
            WriteI32(list.Count);
        }
        public override void WriteListEnd() { }
        public override void WriteSetBegin(TSet set)
        {
            WriteByte((byte)set.ElementType);
            WriteI32(set.Count);
        }
        public override void WriteSetEnd() { }
        public override void WriteBool(bool b) { WriteByte(b ? (byte)1 : (byte)0); }
        public override void WriteByte(byte b) { WriteRaw(new byte[] { b }); }
        public override void WriteI16(short i16) { WriteRaw(BigEndian(i16, 2)); }
        public override void WriteI32(int i32) { WriteRaw(BigEndian(i32, 4)); }
        public override void WriteI64(long i64) { WriteRaw(BigEndian(i64, 8)); }
        public override void WriteDouble(double d) { WriteI64(BitConverter.DoubleToInt64Bits(d)); }
        public override void WriteBinary(byte[] b)
        {
            WriteI32(b.Length);
            WriteRaw(b);
        }

        public override TMessage ReadMessageBegin()
        {
            int version = ReadI32();
            if (((uint)version & 0xffff0000) != VERSION_1)
                throw new TTransportException("Bad version in ReadMessageBegin: " + version, null);
            var type = (TMessageType)(version & 0xff);
            return new TMessage(ReadString(), type, ReadI32());
        }
        public override void ReadMessageEnd() { }
        public override TStruct ReadStructBegin() { return new TStruct(); }
        public override void ReadStructEnd() { }
        public override TField ReadFieldBegin()
        {
            var type = (TType)ReadByte();
            return new TField(null, type, type == TType.Stop ? (short)0 : ReadI16());
        }
        public override void ReadFieldEnd() { }
        public override TMap ReadMapBegin()
        {
            var keyType = (TType)ReadByte();
            var valueType = (TType)ReadByte();
            return new TMap(keyType, valueType, ReadI32());
        }
        public override void ReadMapEnd() { }
        public override TList ReadListBegin()
        {
            var elementType = (TType)ReadByte();
            return new TList(elementType, ReadI32());
        }
        public override void ReadListEnd() { }
        public override TSet ReadSetBegin()
        {
            var elementType = (TType)ReadByte();
            return new TSet(elementType, ReadI32());
        }
        public override void ReadSetEnd() { }
        public override bool ReadBool() { return ReadByte() == 1; }
        public override byte ReadByte() { return ReadRaw(1)[0]; }
        public override short ReadI16() { return (short)ReadBigEndian(2); }
        public override int ReadI32() { return (int)ReadBigEndian(4); }
        public override long ReadI64() { return ReadBigEndian(8); }
        public override double ReadDouble() { return BitConverter.Int64BitsToDouble(ReadI64()); }
        public override byte[] ReadBinary() { return ReadRaw(ReadI32()); }
    }
}
