/*
 * Logs a C-style struct layout for four types, listing each field's offset, size and end, with
 * explicit pad lines for gaps between fields and after the last one. Offsets and sizes come from
 * Marshal, so they describe the unmanaged layout. Each type takes two passes: the first collects
 * field lines and stores the gap after each field on that field's line, the second pads the text
 * so the offset comments line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

public static class InspectPaddingMain {
    public static void inspectPaddingMain() {
        Type[] typesToInspect = new[] {
            typeof(Prop),
            typeof(PlatformExtraData),
            typeof(Node),
            typeof(ConnectionPoint),
        };

        StringBuilder sb = new StringBuilder();

        foreach (Type t in typesToInspect) {
            sb.AppendLine($"struct {t.Name} // {sizeOf(t)}");
            sb.AppendLine("{");

            var fields = t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            List<Line> fieldLines = new();
            for (int i = 0; i < fields.Length; i++) {
                var field = fields[i];
                string s = $"  {field.FieldType.Name} {field.Name};";
                Line line = new Line { text = s, field = field };

                if (i != 0) {
                    // The gap is this field's start minus the previous field's end: an int at 0
                    // (ending at 4) followed by a field at 8 puts pad[4] after the int.
                    int fieldStart = (int)Marshal.OffsetOf(t, fields[i].Name);
                    int prevFieldEnd = (int)Marshal.OffsetOf(t, fields[i-1].Name) + sizeOf(fields[i-1].FieldType);
                    int padding = fieldStart - prevFieldEnd;
                    fieldLines[i - 1].padding = padding;
                    SUtil.ReleaseAssert(line.padding >= 0, "");
                }

                fieldLines.Add(line);
            }
            int maxTextLength = fieldLines.Max(l => l.text.Length);
            for (int i = 0; i < fields.Length; i++) {
                // Pads each line to one space past the longest so the trailing offset comments
                // form a column.
                fieldLines[i].text += new string(' ', maxTextLength + 1 - fieldLines[i].text.Length);
            }

            for (int i = 0; i < fieldLines.Count; i++) {
                int fieldStart = (int)Marshal.OffsetOf(t, fieldLines[i].field.Name);
                int fieldSize = sizeOf(fieldLines[i].field.FieldType);
                int end = fieldStart + fieldSize;
                sb.AppendLine(fieldLines[i].text + $"// {fieldStart,3} + {fieldSize,3} = {end,3}");
                if (fieldLines[i].padding > 0) {
                    sb.AppendLine($"  byte pad[{fieldLines[i].padding}];");
                }
            }

            // Tail padding: a 16-byte type whose last field ends at 12 gets pad[4].
            int lastPadding = sizeOf(t) - ((int)Marshal.OffsetOf(t, fields[fields.Length - 1].Name) + sizeOf(fields[fields.Length - 1].FieldType));
            if (lastPadding > 0) {
                sb.AppendLine($"  byte pad[{lastPadding}];");
            }

            sb.AppendLine("}\n\n");
        }

        Debug.Log(sb.ToString());
    }

    private static int sizeOf(Type type) {
        // Enums are measured by their underlying integer type.
        if (type.IsEnum) {
            return sizeOf(Enum.GetUnderlyingType(type));
        }
        return Marshal.SizeOf(type);
    }

    private class Line {
        public string text;
        public FieldInfo field;
        public int padding;
    }
}
