/*
 * Holds one shader uniform: its name, expected CLR type, current value, GL location and reported
 * GL type. Apply uploads value with the GL call chosen by uniformType. ParseUniformType maps a
 * type name to the CLR type that values should have. GetUniformTypeCodes lists the GL types that a
 * CLR value type may be paired with.
 */
using System;
using OpenTK;
using OpenTK.Graphics.ES20;

internal sealed class ShaderUniform
{
    internal string name;
    internal Type type;
    internal object value;
    internal int location;
    internal ActiveUniformType uniformType;

    /// <summary>
    /// GL.Uniform calls write to the program currently in use, so the owning program must be bound
    /// before this runs.
    /// </summary>
    internal void Apply()
    {
        // With no value nothing is uploaded, and the uniform keeps whatever it held in the
        // program.
        if (value == null)
            return;

        // Each case unboxes value to the exact type it names, so the stored object must be of that
        // type or the cast throws. GL types with no case upload nothing.
        switch (uniformType)
        {
            case ActiveUniformType.Bool:
                // Booleans are sent as 0 or 1 through the integer call.
                GL.Uniform1(location, (bool)value ? 1 : 0);
                return;
            case ActiveUniformType.Int:
                GL.Uniform1(location, (int)value);
                return;
            case ActiveUniformType.Float:
                GL.Uniform1(location, (float)value);
                return;
            case ActiveUniformType.FloatVec2:
            // Boolean vectors go through the float vector call, and the GL converts nonzero
            // components to true.
            case ActiveUniformType.BoolVec2:
                GL.Uniform2(location, (Vector2)value);
                return;
            case ActiveUniformType.IntVec2:
                // An integer vector takes integers; its value comes as a float vector.
                Vector2 vector2 = (Vector2)value;
                GL.Uniform2(location, (int)vector2.X, (int)vector2.Y);
                return;
            case ActiveUniformType.FloatMat2:
                Matrix2 matrix2 = (Matrix2)value;
                GL.UniformMatrix2(location, false, ref matrix2);
                return;
            case ActiveUniformType.FloatVec3:
            case ActiveUniformType.BoolVec3:
                GL.Uniform3(location, (Vector3)value);
                return;
            case ActiveUniformType.IntVec3:
                Vector3 vector3 = (Vector3)value;
                GL.Uniform3(location, (int)vector3.X, (int)vector3.Y, (int)vector3.Z);
                return;
            case ActiveUniformType.FloatMat3:
                Matrix3 matrix3 = (Matrix3)value;
                GL.UniformMatrix3(location, false, ref matrix3);
                return;
            case ActiveUniformType.FloatVec4:
            case ActiveUniformType.BoolVec4:
                GL.Uniform4(location, (Vector4)value);
                return;
            case ActiveUniformType.IntVec4:
                Vector4 vector4 = (Vector4)value;
                GL.Uniform4(location, (int)vector4.X, (int)vector4.Y, (int)vector4.Z, (int)vector4.W);
                return;
            case ActiveUniformType.FloatMat4:
                Matrix4 matrix4 = (Matrix4)value;
                GL.UniformMatrix4(location, false, ref matrix4);
                return;
            case ActiveUniformType.Sampler2D:
                // A 2D sampler is set to an integer, the texture unit it reads from.
                GL.Uniform1(location, (int)value);
                return;
        }
    }

    internal static Type ParseUniformType(string typeName)
    {
        // Names are checked in order and the first match wins. Each vector type accepts three
        // names, and the last check maps two more names to int.
        if (typeName == StringTable.Get(-1423570874))
            return typeof(bool);
        if (typeName == StringTable.Get(-1423699892))
            return typeof(int);
        if (typeName == StringTable.Get(-1423570851))
            return typeof(float);
        if (typeName == StringTable.Get(-1423570863) || typeName == StringTable.Get(-1423570784) || typeName == StringTable.Get(-1423570766))
            return typeof(Vector2);
        if (typeName == StringTable.Get(-1423570814) || typeName == StringTable.Get(-1423570795) || typeName == StringTable.Get(-1423570713))
            return typeof(Vector3);
        if (typeName == StringTable.Get(-1423570697) || typeName == StringTable.Get(-1423570746) || typeName == StringTable.Get(-1423570728))
            return typeof(Vector4);
        if (typeName == StringTable.Get(-1423570136))
            return typeof(Matrix2);
        if (typeName == StringTable.Get(-1423570120))
            return typeof(Matrix3);
        if (typeName == StringTable.Get(-1423570168))
            return typeof(Matrix4);
        if (typeName == StringTable.Get(-1423570152) || typeName == StringTable.Get(-1423570072))
            return typeof(int);

        // Unrecognised names throw, with the name in the message.
        throw new NotSupportedException(string.Format(StringTable.Get(-1423570058), typeName));
    }

    /// <summary>
    /// Several GL codes can come back for one CLR type. Integers may set an int or a sampler, and
    /// each vector type may set a bool, int or float vector.
    /// </summary>
    internal static ActiveUniformType[] GetUniformTypeCodes(Type valueType)
    {
        if (valueType == typeof(bool))
            return new[] { ActiveUniformType.Bool };
        if (valueType == typeof(int) || valueType == typeof(uint))
            return new[] { ActiveUniformType.Int, ActiveUniformType.Sampler2D };
        if (valueType == typeof(float) || valueType == typeof(double))
            return new[] { ActiveUniformType.Float };
        if (valueType == typeof(Vector2))
            return new[] { ActiveUniformType.BoolVec2, ActiveUniformType.IntVec2, ActiveUniformType.FloatVec2 };
        if (valueType == typeof(Vector3))
            return new[] { ActiveUniformType.BoolVec3, ActiveUniformType.IntVec3, ActiveUniformType.FloatVec3 };
        if (valueType == typeof(Vector4))
            return new[] { ActiveUniformType.BoolVec4, ActiveUniformType.IntVec4, ActiveUniformType.FloatVec4 };
        // Non-square matrix types map to the square code with the same first dimension.
        if (valueType == typeof(Matrix2) || valueType == typeof(Matrix2x3) || valueType == typeof(Matrix2x4))
            return new[] { ActiveUniformType.FloatMat2 };
        if (valueType == typeof(Matrix3) || valueType == typeof(Matrix3x2) || valueType == typeof(Matrix3x4))
            return new[] { ActiveUniformType.FloatMat3 };
        if (valueType == typeof(Matrix4) || valueType == typeof(Matrix4x2) || valueType == typeof(Matrix4x3))
            return new[] { ActiveUniformType.FloatMat4 };

        // Types not listed throw rather than return an empty array.
        throw new NotSupportedException();
    }
}
