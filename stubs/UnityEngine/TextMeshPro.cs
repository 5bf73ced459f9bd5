// Stand-in for TextMesh Pro: text with rich-text tags and a visible-character limit, as data the
// host's text screen reads. It lays nothing out, so textInfo reports no characters and no pages
// (arrays keep TMP's initial sizes), and the typewriter reveals by maxVisibleCharacters alone.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        Center,
        MidlineLeft,
        BottomRight
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal
    }

    public enum TextOverflowModes
    {
        Overflow,
        Page
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public static class TMP_Settings
    {
        /// <summary>
        /// No font asset ships with the stand-in.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get { return null; }
        }
    }

    public struct TMP_CharacterInfo
    {
        public int pageNumber;
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_PageInfo
    {
        public int lastCharacterIndex;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int pageCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_PageInfo[] pageInfo = new TMP_PageInfo[4];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var copy = new TMP_MeshInfo[meshInfo.Length];
            for (int i = 0; i < meshInfo.Length; i++)
            {
                copy[i] = new TMP_MeshInfo { mesh = meshInfo[i].mesh, vertices = (Vector3[])meshInfo[i].vertices?.Clone() };
            }

            return copy;
        }
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public int pageToDisplay { get; set; } = 1;
        public int maxVisibleCharacters { get; set; } = 99999;
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>
        /// Empty here; TMP's UpdateGeometry sends the given mesh to the canvas renderer for that
        /// material index, so edited vertices show nothing with this stub.
        /// </summary>
        public void UpdateGeometry(Mesh mesh, int index)
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
