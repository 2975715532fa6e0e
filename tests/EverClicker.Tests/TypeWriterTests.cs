/*
 * Scans every type of the assembly that defines KeyFrame into a TypeIndex and builds the graph's
 * implicit links. It then writes the graph as an assembly in a fresh temp folder and loads it into
 * a collectible load context. The test checks that KeyFrame's m_fTime field carries exactly one
 * PropertyFlagsAttribute, whose single named argument is PF_SAVE.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using MetadataGen;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The type metadata writer: the game's types, scanned into a type graph, written into an assembly.
	/// </summary>
	public class TypeWriterTests
	{
		[Fact]
		public void TheWrittenMetadataKeepsTheAttributesOfTheGamesTypes()
		{
			TypeIndex index = new TypeIndex();
			foreach (Type type in typeof(KeyFrame).Assembly.GetTypes())
			{
				index.AddType(type);
			}
			index.Graph.BuildImplicitLinks();
			string dll = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "GameMeta.dll");
			TypeWriter.Write(dll, index.Graph, index.Graph.Resolve());

			Assembly written = new AssemblyLoadContext(null, true).LoadFromAssemblyPath(Path.GetFullPath(dll));
			CustomAttributeData flags = Assert.Single(written.GetType("GameMeta.KeyFrame").GetField("m_fTime").GetCustomAttributesData());
			Assert.Equal("GameMeta.PropertyFlagsAttribute", flags.AttributeType.FullName);
			Assert.Equal((int)PropertyFlags.PF_SAVE, Convert.ToInt32(Assert.Single(flags.NamedArguments).TypedValue.Value));
			Directory.Delete(Path.GetDirectoryName(dll), true);
		}
	}
}
