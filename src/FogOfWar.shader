Shader "Custom/FogOfWar"
{
    Properties
    {
        _RevealTexture ("Reveal Texture", 2D) = "black" {}
        _ExploredTexture ("Explored Texture", 2D) = "black" {}
        _FogColor ("Fog Color", Color) = (0, 0, 0, 0.95)
        _ExploredColor ("Explored Color", Color) = (0.08, 0.08, 0.08, 0.7)
    }
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off

        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"

            sampler2D _RevealTexture;
            sampler2D _ExploredTexture;
            fixed4 _FogColor;
            fixed4 _ExploredColor;

            struct v2f
            {
                float4 pos : SV_POSITION;
                float2 uv : TEXCOORD0;
            };

            v2f vert (appdata_base v)
            {
                v2f o;
                o.pos = UnityObjectToClipPos(v.vertex);
                o.uv = v.texcoord.xy;
                return o;
            }

            // Fog colour where nothing was seen, explored colour where it was, clear where seen now.
            fixed4 frag (v2f i) : SV_Target
            {
                fixed4 fog = lerp(_FogColor, _ExploredColor, tex2D(_ExploredTexture, i.uv).r);
                fog.a *= 1 - tex2D(_RevealTexture, i.uv).r;
                return fog;
            }
            ENDCG
        }
    }
}
