// Stand-in for the parts of HelixToolkit.Wpf that the 3D simulation uses.
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
	public class MeshBuilder
	{
		public MeshBuilder(bool generateNormals, bool generateTextureCoordinates)
		{
		}

		public void Append(MeshGeometry3D mesh)
		{
		}

		public MeshGeometry3D ToMesh(bool freeze = true)
		{
			return new MeshGeometry3D();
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

	public class ModelImporter
	{
		public Model3DGroup Load(string path)
		{
			return new Model3DGroup();
		}
	}
}
