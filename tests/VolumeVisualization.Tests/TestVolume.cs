/*
 * Builds test volumes by writing a temporary file and loading it with Volume.readFile. It also
 * reads fields by reflection, so tests can inspect private state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Volume_Visualization;
using Xunit;

// Windows Forms controls are made on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VolumeVisualization.Tests
{
    /// <summary>
    /// Writes volume files in the format Volume.readFile reads, and reads private fields.
    /// </summary>
    static class TestVolume
    {
        public static string Write(int xDim, int yDim, int zDim, Func<int, int, int, int> value)
        {
            string path = Path.GetTempFileName();
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // The header is three 16-bit dimensions, then one 16-bit sample per voxel with x
                // varying fastest; values above 65535 keep only their low 16 bits.
                writer.Write((ushort)xDim);
                writer.Write((ushort)yDim);
                writer.Write((ushort)zDim);
                for (int z = 0; z < zDim; z++)
                    for (int y = 0; y < yDim; y++)
                        for (int x = 0; x < xDim; x++)
                            writer.Write((ushort)value(x, y, z));
            }
            return path;
        }

        public static Volume Read(int xDim, int yDim, int zDim, Func<int, int, int, int> value)
        {
            Volume volume = new Volume();
            volume.progressBar = new ProgressBar();
            // The test fails here if readFile rejects the file just written.
            Assert.True(volume.readFile(Write(xDim, yDim, zDim, value)));
            return volume;
        }

        public static T Field<T>(object owner, string name)
        {
            // GetField does not return private fields declared on a base type, so each class up
            // the chain is searched in turn; this lets a subclass instance expose its base class's
            // private fields.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
