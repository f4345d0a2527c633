namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps its GameObject out of every parent layout group, always.
    /// </summary>
    public class StaticLayoutIgnorer : MonoBehaviour, ILayoutIgnorer
    {
        public bool ignoreLayout
        {
            get { return true; }
        }
    }
}
