// Stand-in for TextMeshPro (part E1): only the members the game calls. Not Unity's code.
// Text is kept, not drawn; the player's `show` prints it.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : MonoBehaviour
    {
        public virtual string text { get; set; } = "";
    }

    /// <summary>A text component in the world.</summary>
    public class TextMeshPro : TMP_Text { }
}
