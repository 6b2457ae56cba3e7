// Stand-in for TextMeshPro's text component (TMPro.TMP_Text), part of the host that can't be had here.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        private string m_text = "";

        public virtual string text
        {
            get => m_text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_text = value;
        }

        /// <summary>Stores the text without going through the text setter.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetText(string sourceText)
        {
            m_text = sourceText;
        }
    }
}
