/*
 * Graph node asset holding multi-line text, kept in a machine's comments list.
 */
using UnityEngine;

namespace BRANETEC.Unity
{
    public class CommentObject : NodeObjectBase
    {
        [TextArea]
        public string text;
    }
}
