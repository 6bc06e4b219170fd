// Stand-in for the game's server: reads multipart/form-data bodies (fields and files).
using System;
using System.Collections.Generic;
using System.Text;

namespace GameServerStandIn
{
    static class Multipart
    {
        public static void Parse(byte[] body, string contentType, Dictionary<string, string> fields, Dictionary<string, byte[]> files)
        {
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=", StringComparison.Ordinal) + 9).Trim('"');
            byte[] marker = Encoding.ASCII.GetBytes(boundary);
            int pos = IndexOf(body, marker, 0);
            while (pos >= 0)
            {
                int start = pos + marker.Length + 2;
                int next = IndexOf(body, marker, start);
                if (next < 0) break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = headerEnd + 4, dataLength = next - 2 - dataStart;
                string name = Attribute(headers, "name");
                if (name != null)
                {
                    if (Attribute(headers, "filename") != null)
                    {
                        var data = new byte[dataLength];
                        Array.Copy(body, dataStart, data, 0, dataLength);
                        files[name] = data;
                    }
                    else fields[name] = Encoding.UTF8.GetString(body, dataStart, dataLength);
                }
                pos = next;
            }
        }

        static string Attribute(string headers, string attr)
        {
            string disposition = Array.Find(headers.Split("\r\n"), h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) ?? "";
            foreach (string part in disposition.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith(attr + "=", StringComparison.OrdinalIgnoreCase)) return p.Substring(attr.Length + 1).Trim('"');
            }
            return null;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
