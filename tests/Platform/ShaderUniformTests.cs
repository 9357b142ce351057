/*
 * Checks ShaderUniform's two mappings. ParseUniformType turns a type name from StringTable into a
 * .NET value type, and GetUniformTypeCodes lists the OpenGL ES uniform types that a .NET type may
 * be bound to. Both throw NotSupportedException for anything they do not know.
 */
using System;
using OpenTK;
using OpenTK.Graphics.ES20;
using Xunit;

public class ShaderUniformTests
{
    [Fact]
    public void ParsesTypeNamesToValueTypes()
    {
        // The GLSL names are hidden strings: each stands here as its number.
        Assert.Equal(typeof(bool), ShaderUniform.ParseUniformType(StringTable.Get(-1423570874)));
        Assert.Equal(typeof(int), ShaderUniform.ParseUniformType(StringTable.Get(-1423699892)));
        Assert.Equal(typeof(float), ShaderUniform.ParseUniformType(StringTable.Get(-1423570851)));
        Assert.Equal(typeof(Vector2), ShaderUniform.ParseUniformType(StringTable.Get(-1423570766)));
        Assert.Equal(typeof(Vector3), ShaderUniform.ParseUniformType(StringTable.Get(-1423570795)));
        Assert.Equal(typeof(Vector4), ShaderUniform.ParseUniformType(StringTable.Get(-1423570697)));
        Assert.Equal(typeof(Matrix3), ShaderUniform.ParseUniformType(StringTable.Get(-1423570120)));
        // Two different names both parse to int, so the mapping from name to type is many-to-one.
        Assert.Equal(typeof(int), ShaderUniform.ParseUniformType(StringTable.Get(-1423570072)));
        Assert.Throws<NotSupportedException>(() => ShaderUniform.ParseUniformType("x"));
    }

    [Fact]
    public void MapsValueTypesToTheUniformTypesTheyFit()
    {
        // An unsigned int fits both Int and Sampler2D uniforms, while double fits only Float, and
        // Vector3 fits the bool, int and float three-part vectors.
        Assert.Equal(new[] { ActiveUniformType.Int, ActiveUniformType.Sampler2D }, ShaderUniform.GetUniformTypeCodes(typeof(uint)));
        Assert.Equal(new[] { ActiveUniformType.Float }, ShaderUniform.GetUniformTypeCodes(typeof(double)));
        Assert.Equal(new[] { ActiveUniformType.BoolVec3, ActiveUniformType.IntVec3, ActiveUniformType.FloatVec3 }, ShaderUniform.GetUniformTypeCodes(typeof(Vector3)));
        // Matrix4x3 maps to FloatMat4 alone, and an unrelated type such as string throws.
        Assert.Equal(new[] { ActiveUniformType.FloatMat4 }, ShaderUniform.GetUniformTypeCodes(typeof(Matrix4x3)));
        Assert.Throws<NotSupportedException>(() => ShaderUniform.GetUniformTypeCodes(typeof(string)));
    }
}
