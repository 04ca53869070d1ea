/*
 * Renders its Input brush through a pixel shader loaded from a URI built by Global.MakePackUri.
 * The shader is created and frozen once in the static constructor and shared by every instance,
 * and Input is bound to sampler register 0.
 */
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace GreyscaleEffectApp
{
    public class GreyscaleEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(GreyscaleEffect), 0);
        private   static PixelShader pixelShader = new PixelShader();
        static GreyscaleEffect()
        { 
            pixelShader.UriSource = Global.MakePackUri("CustomEffects/Bytecode/Greyscale.ps");
            pixelShader.Freeze();
        }

        public GreyscaleEffect()
        {
            PixelShader = pixelShader;
            // Pushes the current Input value to the shader, so it is sampled even before Input is
            // set.
            UpdateShaderValue(InputProperty);
        }
        public Brush Input
        {
            get { return ((Brush)(GetValue(InputProperty))); }
            set { SetValue(InputProperty, value); }
        }
    }
}
