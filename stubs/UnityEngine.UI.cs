// Stand-in for Unity UI's Text component (UnityEngine.UI), part of the host that can't be had here.
using System.Runtime.CompilerServices;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_Text = value;
        }
    }
}
