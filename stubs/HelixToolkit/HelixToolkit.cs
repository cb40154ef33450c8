// Stand-in for the parts of HelixToolkit.Wpf that the 3D simulation uses: a mesh builder that
// joins meshes, an attached Name, and an importer that reads the meshes of a .3ds file.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
	/// <summary>Joins meshes into one. Normals and texture coordinates are not kept: every
	/// caller passes false for both.</summary>
	public class MeshBuilder
	{
		private readonly Point3DCollection positions = new Point3DCollection();
		private readonly Int32Collection triangleIndices = new Int32Collection();

		public MeshBuilder(bool generateNormals, bool generateTextureCoordinates)
		{
		}

		/// <summary>Adds the positions and triangles of mesh; its indices move past the positions already held.</summary>
		public void Append(MeshGeometry3D mesh)
		{
			int offset = positions.Count;
			foreach (Point3D p in mesh.Positions) positions.Add(p);
			foreach (int i in mesh.TriangleIndices) triangleIndices.Add(i + offset);
		}

		public MeshGeometry3D ToMesh(bool freeze = true)
		{
			MeshGeometry3D mesh = new MeshGeometry3D();
			mesh.Positions = positions.Clone();
			mesh.TriangleIndices = triangleIndices.Clone();
			if (freeze) mesh.Freeze();
			return mesh;
		}
	}

	public static class AttachedProperties
	{
		public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AttachedProperties));

		public static string GetName(DependencyObject element)
		{
			return (string)element.GetValue(NameProperty);
		}

		public static void SetName(DependencyObject element, string value)
		{
			element.SetValue(NameProperty, value);
		}
	}

	/// <summary>Reads .3ds files: each mesh becomes an unfrozen GeometryModel3D without material.</summary>
	public class ModelImporter
	{
		/// <summary>Throws on a missing file and InvalidDataException or EndOfStreamException on a bad one.</summary>
		public Model3DGroup Load(string path)
		{
			Model3DGroup group = new Model3DGroup();
			using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
			{
				if (reader.ReadUInt16() != 0x4D4D) throw new InvalidDataException("Not a .3ds file: " + path);
				ReadChunks(reader, reader.ReadInt32(), group, null);
			}
			return group;
		}

		/// <summary>Reads the chunks up to end: main 4D4D, editor 3D3D, object 4000 (its name skipped),
		/// mesh 4100, vertex list 4110, face list 4120; any other chunk is skipped.</summary>
		private static void ReadChunks(BinaryReader reader, long end, Model3DGroup group, MeshGeometry3D mesh)
		{
			while (reader.BaseStream.Position < end)
			{
				long start = reader.BaseStream.Position;
				ushort id = reader.ReadUInt16();
				int length = reader.ReadInt32();
				if (length < 6 || start + length > end) throw new InvalidDataException("Bad .3ds chunk " + id.ToString("X4"));
				long next = start + length;
				switch (id)
				{
					case 0x3D3D:
						ReadChunks(reader, next, group, null);
						break;
					case 0x4000:
						while (reader.ReadByte() != 0) { }
						ReadChunks(reader, next, group, null);
						break;
					case 0x4100:
						MeshGeometry3D newMesh = new MeshGeometry3D();
						ReadChunks(reader, next, group, newMesh);
						group.Children.Add(new GeometryModel3D(newMesh, null));
						break;
					case 0x4110:
						if (mesh == null) break;
						for (int n = reader.ReadUInt16(); n > 0; n--)
							mesh.Positions.Add(new Point3D(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
						break;
					case 0x4120:
						if (mesh == null) break;
						for (int n = reader.ReadUInt16(); n > 0; n--)
						{
							mesh.TriangleIndices.Add(reader.ReadUInt16());
							mesh.TriangleIndices.Add(reader.ReadUInt16());
							mesh.TriangleIndices.Add(reader.ReadUInt16());
							reader.ReadUInt16();
						}
						break;
				}
				reader.BaseStream.Position = next;
			}
		}
	}
}
