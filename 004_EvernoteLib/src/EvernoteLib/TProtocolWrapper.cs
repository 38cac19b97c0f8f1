/*
 * Decorates a Thrift protocol: each call goes to the inner protocol, and the wrapper also builds a
 * readable text trace of the message. A write or read of a message begin starts a fresh text, and
 * struct, field, container and value calls append to it. The matching message end passes the
 * finished text to MessageWritten or MessageRead. The type of the last field seen decides whether
 * binary data is shown as UTF-8 text or as hex bytes. Create returns the wrapper only while the
 * static EnableWrapper switch is on.
 */
using System;
using System.Collections.Generic;
using EDAMType = Evernote.EDAM;
using Thrift.Protocol;

namespace EvernoteLib
{
    internal class TProtocolWrapper : TProtocol
    {
        /// <summary>
        /// The constructor is private, so wrappers come only from here. With EnableWrapper false
        /// the given protocol is returned unchanged. The switch is read only at creation, so
        /// turning it on or off later does not affect protocols already created.
        /// </summary>
        public static TProtocol Create(TProtocol protocol)
        {
            if (EnableWrapper)
            {
                return new TProtocolWrapper(protocol);
            }
            else
            {
                return protocol;
            }
        }

        /// <summary>
        /// A process-wide switch, false until set, as an auto-property of type bool.
        /// </summary>
        public static bool EnableWrapper { get; set; }

        /// <summary>
        /// These events are static and shared by every wrapper instance. Handlers get one
        /// multi-line string per complete message, and the string carries nothing that identifies
        /// the instance.
        /// </summary>
        public static event Action<string> MessageWritten;
        public static event Action<string> MessageRead;

        /// <summary>
        /// The inner protocol does all the real encoding and decoding. The base class is given the
        /// same transport.
        /// </summary>
        private TProtocol _protocol;
        /// <summary>
        /// Write and read traces are kept apart, so text for a request being written and a response
        /// being read does not mix.
        /// </summary>
        private string _written;
        private string _read;

        /// <summary>
        /// Set by both WriteFieldBegin and ReadFieldBegin, so binary values are labelled by
        /// whichever field header came last. For a list&lt;string&gt; field the stored type is
        /// List, so its string elements are logged as hex.
        /// </summary>
        private TType _fieldType;

        private TProtocolWrapper(TProtocol protocol)
            : base(protocol.Transport)
        {
            this._protocol = protocol;
        }

        public override void WriteMessageBegin(TMessage message)
        {
            // The inner write runs first, so a throwing write leaves the trace alone. The trace is
            // then restarted, not appended to.
            _protocol.WriteMessageBegin(message);
            _written = string.Format("Message [{0}] Type [{1}] SeqID [{2}]",
                message.Name, message.Type, message.SeqID);
        }

        public override void WriteMessageEnd()
        {
            _protocol.WriteMessageEnd();
            // The event fires only after the inner WriteMessageEnd returns. A message whose
            // writing throws earlier is therefore never reported.
            if (MessageWritten != null)
            {
                MessageWritten(_written);
            }
        }

        public override void WriteStructBegin(TStruct struc)
        {
            _protocol.WriteStructBegin(struc);
            _written += "\n Struct [" + struc.Name + "]";
        }

        public override void WriteStructEnd()
        {
            _protocol.WriteStructEnd();
        }

        public override void WriteFieldBegin(TField field)
        {
            _protocol.WriteFieldBegin(field);
            // WriteBinary reads this to choose between text and hex.
            _fieldType = field.Type;
            _written += string.Format("\n Field [{0}] Type [{1}] ID [{2}]",
                field.Name, field.Type, field.ID);
        }

        public override void WriteFieldEnd()
        {
            _protocol.WriteFieldEnd();
        }

        public override void WriteFieldStop()
        {
            _protocol.WriteFieldStop();
        }

        public override void WriteMapBegin(TMap map)
        {
            _protocol.WriteMapBegin(map);
            _written += string.Format("\n Map Cound [{0}] KeyType [{1}] ValueType [{2}]",
                map.Count, map.KeyType, map.ValueType);
        }

        public override void WriteMapEnd()
        {
            _protocol.WriteMapEnd();
        }

        public override void WriteListBegin(TList list)
        {
            _protocol.WriteListBegin(list);
            _written += string.Format("\n List Cound [{0}] ElementType [{1}]",
                list.Count, list.ElementType);
        }

        public override void WriteListEnd()
        {
            _protocol.WriteListEnd();
        }

        public override void WriteSetBegin(TSet set)
        {
            _protocol.WriteSetBegin(set);
            _written += string.Format("\n Set Cound [{0}] ElementType [{1}]",
                set.Count, set.ElementType);
        }

        public override void WriteSetEnd()
        {
            _protocol.WriteSetEnd();
        }

        /// <summary>
        /// Scalar values go on the same line as their field header. For example a field followed by
        /// WriteI32(5) gives "... ID [1] I32 [5]".
        /// </summary>
        public override void WriteBool(bool b)
        {
            _protocol.WriteBool(b);
            _written += " Bool [" + b + "]";
        }

        public override void WriteByte(byte b)
        {
            _protocol.WriteByte(b);
            _written += " Byte [" + b + "]";
        }

        public override void WriteI16(short i16)
        {
            _protocol.WriteI16(i16);
            _written += " I16 [" + i16 + "]";
        }

        public override void WriteI32(int i32)
        {
            _protocol.WriteI32(i32);
            _written += " I32 [" + i32 + "]";
        }

        public override void WriteI64(long i64)
        {
            _protocol.WriteI64(i64);
            _written += " I64 [" + i64 + "]";
        }

        public override void WriteDouble(double d)
        {
            _protocol.WriteDouble(d);
            _written += " Double [" + d + "]";
        }

        public override void WriteBinary(byte[] b)
        {
            _protocol.WriteBinary(b);
            // Thrift carries strings as binary, so for a String field the bytes are decoded as
            // UTF-8. Any other bytes are appended as lower-case hex without padding, so 0x0A, 0xFF
            // become " a ff".
            if (_fieldType == TType.String)
            {
                _written += " String [" + System.Text.Encoding.UTF8.GetString(b) + "]";
            }
            else
            {
                _written += " Bynary [";
                foreach (byte c in b)
                {
                    _written += " " + c.ToString("x");
                }
                _written += "]";
            }
        }

        public override TMessage ReadMessageBegin()
        {
            // The header is read from the inner protocol first, and the read trace is restarted
            // from it.
            TMessage message = _protocol.ReadMessageBegin();
            _read = string.Format("Message [{0}] Type [{1}] SeqID [{2}]",
                message.Name, message.Type, message.SeqID);
            return message;
        }

        public override void ReadMessageEnd()
        {
            _protocol.ReadMessageEnd();
            // This fires only once the inner ReadMessageEnd has completed, with the text gathered
            // since ReadMessageBegin.
            if (MessageRead != null)
            {
                MessageRead(_read);
            }
        }

        public override TStruct ReadStructBegin()
        {
            TStruct struc = _protocol.ReadStructBegin();
            _read += string.Format("\n Struct [{0}]", struc.Name);
            return struc;
        }

        public override void ReadStructEnd()
        {
            _protocol.ReadStructEnd();
        }

        public override TField ReadFieldBegin()
        {
            TField field = _protocol.ReadFieldBegin();
            // Recorded so ReadBinary can decide how to show the following value.
            _fieldType = field.Type;
            _read += string.Format("\n Field [{0}] Type [{1}] ID [{2}]",
                field.Name, field.Type, field.ID);
            return field;
        }

        public override void ReadFieldEnd()
        {
            _protocol.ReadFieldEnd();
        }

        public override TMap ReadMapBegin()
        {
            TMap map = _protocol.ReadMapBegin();
            _read += string.Format("\n Map Count [{0}] KeyType [{1}] ValueType [{2}]",
                map.Count, map.KeyType, map.ValueType);
            return map;
        }

        public override void ReadMapEnd()
        {
            _protocol.ReadMapEnd();
        }

        public override TList ReadListBegin()
        {
            TList list = _protocol.ReadListBegin();
            _read += string.Format("\n List Count [{0}] ElementType [{1}]",
                list.Count, list.ElementType);
            return list;
        }

        public override void ReadListEnd()
        {
            _protocol.ReadListEnd();
        }

        public override TSet ReadSetBegin()
        {
            TSet set = _protocol.ReadSetBegin();
            _read += string.Format("\n Set Count [{0}] ElementType [{1}]",
                set.Count, set.ElementType);
            return set;
        }

        public override void ReadSetEnd()
        {
            _protocol.ReadSetEnd();
        }

        public override bool ReadBool()
        {
            bool b = _protocol.ReadBool();
            _read += " Bool [" + b + "]";
            return b;
        }

        public override byte ReadByte()
        {
            byte b = _protocol.ReadByte();
            _read += " Byte [" + b + "]";
            return b;
        }

        public override short ReadI16()
        {
            short b = _protocol.ReadI16();
            _read += " I16 [" + b + "]";
            return b;
        }

        public override int ReadI32()
        {
            int b = _protocol.ReadI32();
            _read += " I32 [" + b + "]";
            return b;
        }

        public override long ReadI64()
        {
            long b = _protocol.ReadI64();
            _read += " I64 [" + b + "]";
            return b;
        }

        public override double ReadDouble()
        {
            double b = _protocol.ReadDouble();
            _read += " Double [" + b + "]";
            return b;
        }

        public override byte[] ReadBinary()
        {
            byte[] b = _protocol.ReadBinary();
            // Uses the same decoding as WriteBinary. The array from the inner protocol is logged
            // and returned without change.
            if (_fieldType == TType.String)
            {
                _read += " String [" + System.Text.Encoding.UTF8.GetString(b) + "]";
            }
            else
            {
                _read += " Bynary [";
                foreach (byte c in b)
                {
                    _read += " " + c.ToString("x");
                }
                _read += "]";
            }
            return b;
        }
    }
}
