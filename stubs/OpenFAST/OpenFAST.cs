// Stand-in for the OpenFAST library: a small FAST 1.1 decoder for what LTP's two template files
// use (presence map, template id, stop-bit uInt32, ASCII string, decimal, sequence with its
// length), with mandatory fields and no operators.
using System;
using System.Collections.Generic;
using System.IO;
using OpenFAST.Template;

namespace OpenFAST
{
    public class Context
    {
        public TemplateRegistry TemplateRegistry { get; } = new TemplateRegistry();
    }

    public class GroupValue
    {
        internal Field[] Fields;
        public object[] Values;

        public SequenceValue GetSequence(string name)
        {
            return (SequenceValue)Values[Array.FindIndex(Fields, f => f.Name == name)];
        }
    }

    public class Message : GroupValue
    {
        public MessageTemplate Template;
    }

    public class SequenceValue
    {
        public List<GroupValue> Elements = new List<GroupValue>();
    }

    public class MessageInputStream
    {
        private readonly Stream input;
        private readonly Context context;
        private string templateId;

        public MessageInputStream(Stream input, Context context)
        {
            this.input = input;
            this.context = context;
        }

        /// <summary>
        /// The next message, or null at the end of the stream. A template id that is not
        /// registered throws.
        /// </summary>
        public Message ReadMessage()
        {
            int b = input.ReadByte();
            if (b < 0) { return null; }
            // The presence map's first bit says whether the template id follows; no field of these
            // templates takes a bit of its own.
            bool templateIdPresent = (b & 0x40) != 0;
            while ((b & 0x80) == 0) { b = ReadByte(); }
            if (templateIdPresent) { templateId = ReadUInt().ToString(); }
            MessageTemplate template = context.TemplateRegistry.Get(templateId ?? string.Empty);
            if (template == null) { throw new InvalidDataException("Template " + templateId + " is not registered."); }
            Message message = new Message { Template = template };
            ReadGroup(message, template.Fields);
            return message;
        }

        public void Reset()
        {
            templateId = null;
        }

        private void ReadGroup(GroupValue group, Field[] fields)
        {
            group.Fields = fields;
            group.Values = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                switch (fields[i].Type)
                {
                    case "uInt32": group.Values[i] = (uint)ReadUInt(); break;
                    case "string": group.Values[i] = ReadAscii(); break;
                    case "decimal": group.Values[i] = ReadDecimal(); break;
                    case "sequence":
                        SequenceValue sequence = new SequenceValue();
                        for (ulong n = ReadUInt(); n > 0; n--)
                        {
                            GroupValue element = new GroupValue();
                            ReadGroup(element, fields[i].Fields);
                            sequence.Elements.Add(element);
                        }
                        group.Values[i] = sequence;
                        break;
                    default: throw new NotSupportedException("FAST field type " + fields[i].Type + ".");
                }
            }
        }

        private int ReadByte()
        {
            int b = input.ReadByte();
            if (b < 0) { throw new EndOfStreamException(); }
            return b;
        }

        // Stop-bit encoding: seven bits a byte, the last byte marked by its top bit.
        private ulong ReadUInt()
        {
            ulong value = 0;
            int b;
            do { b = ReadByte(); value = (value << 7) | (uint)(b & 0x7F); } while ((b & 0x80) == 0);
            return value;
        }

        private long ReadInt()
        {
            int b = ReadByte();
            long value = (b & 0x40) != 0 ? -1 : 0;
            value = (value << 7) | (uint)(b & 0x7F);
            while ((b & 0x80) == 0) { b = ReadByte(); value = (value << 7) | (uint)(b & 0x7F); }
            return value;
        }

        private string ReadAscii()
        {
            var text = new System.Text.StringBuilder();
            int b;
            do { b = ReadByte(); if ((b & 0x7F) != 0) { text.Append((char)(b & 0x7F)); } } while ((b & 0x80) == 0);
            return text.ToString();
        }

        private decimal ReadDecimal()
        {
            long exponent = ReadInt();
            decimal value = ReadInt();
            for (; exponent < 0; exponent++) { value /= 10; }
            for (; exponent > 0; exponent--) { value *= 10; }
            return value;
        }
    }
}
