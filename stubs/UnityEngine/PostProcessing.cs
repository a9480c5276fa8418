// Stand-in for the Unity engine: the post-processing types the project names (no behaviour). Written from the project's callers; not Unity's code.

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : Behaviour
    {
    }

    public sealed class PostProcessResources : Object
    {
    }
}
