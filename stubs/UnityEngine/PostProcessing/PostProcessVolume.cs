// Stand-in for the post-processing package (UnityEngine.Rendering.PostProcessing): volumes and their effect settings, kept (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile profile;

		public float weight = 1f;
	}

	public sealed class PostProcessProfile : Object
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		/// <summary>The profile's settings of the given kind, if it holds them.</summary>
		public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
		{
			foreach (PostProcessEffectSettings setting in settings)
			{
				if (setting is T found)
				{
					outSetting = found;
					return true;
				}
			}
			outSetting = null;
			return false;
		}
	}

	public class PostProcessEffectSettings : Object
	{
	}

	public sealed class Bloom : PostProcessEffectSettings
	{
		public FloatParameter intensity = new FloatParameter();

		public FloatParameter diffusion = new FloatParameter { value = 7f };

		public ColorParameter color = new ColorParameter { value = new Color(1f, 1f, 1f, 1f) };
	}

	public class ParameterOverride<T>
	{
		public T value;
	}

	public sealed class FloatParameter : ParameterOverride<float>
	{
	}

	public sealed class ColorParameter : ParameterOverride<Color>
	{
	}
}
