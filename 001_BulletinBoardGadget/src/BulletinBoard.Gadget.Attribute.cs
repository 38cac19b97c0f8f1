using System;

namespace BulletinBoard.Gadget.Attribute
{
	/// <summary>
	/// Names the gadget factory of a plug-in assembly. The program finds factories through the
	/// plug-in's GadgetSettings.xml (ModuleName, ClassName) and does not read this attribute.
	/// </summary>
	[AttributeUsage( AttributeTargets.Assembly, AllowMultiple = true )]
	public sealed class GadgetFactoryAttribute : System.Attribute
	{
		public GadgetFactoryAttribute( Type factoryType )
		{
			this.FactoryType = factoryType;
		}

		public Type FactoryType { get; private set; }
	}
}

namespace BulletinBoard.Gadget.Controls
{
	/// <summary>
	/// The namespace of the controls the contract offers to plug-ins, which import it; it holds no
	/// control yet, and a namespace only reaches another assembly through a type.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}
