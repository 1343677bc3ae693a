// Stand-in for NodeCanvas.DialogueTrees.DialogueTree: the dialogue graph kind, which the game names only in its usings and never runs.
using NodeCanvas.Framework;

namespace NodeCanvas.DialogueTrees
{
    public class DialogueTree : Graph
    {
    }
}
