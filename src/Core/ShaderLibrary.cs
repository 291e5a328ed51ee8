using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	/// <summary>
	/// Shaders the code switches materials to at runtime.
	/// </summary>
	public class ShaderLibrary : ScriptableObject
	{
		[UsedImplicitly, SerializeField]
		private Shader _foxUnlit;

		public Shader FoxUnlit => _foxUnlit;
	}
}
