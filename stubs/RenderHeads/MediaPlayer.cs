// Stand-in for the MediaPlayer of the RenderHeads AVPro Video Unity asset (commercial): an empty component type.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
    }
}
