/*
 * Tracks, per component, which path it is loading and under which id, so late load callbacks can
 * be recognised; ids come from one static counter shared by all instances.
 */
namespace Unity.ImageLoader
{
    public class ContainerLoadingInfo
    {
        public readonly UnityEngine.Color Color;

        public int LoadingId { get; private set; }

        public bool Valid
        {
            get { return LoadingId >= 0; }
        }

        public bool Unloading;

        public ContainerLoadingInfo(UnityEngine.Color color)
        {
            ResetLoadingId();
            Color = color;
        }

        private string _imageId;
        private static int _nextLoadingId;

        public bool SetNextLoadingId(string imageId, bool useFirstCallback, out int loadingId)
        {
            // A new path or a reset id starts a fresh request. Example: path a holds id 5.
            // Requesting a again with useFirstCallback false gives id 6, so the callback carrying
            // 5 is ignored; with true, id 5 is kept.
            if (imageId != _imageId || !Valid)
            {
                _imageId = imageId;
                var result = ++_nextLoadingId;
                LoadingId = result;
                loadingId = result;
                Unloading = false;
                return true;
            }
            if (useFirstCallback)
            {
                loadingId = LoadingId;
            }
            else
            {
                var result = ++_nextLoadingId;
                LoadingId = result;
                loadingId = result;
            }
            return false;
        }
        
        public void ResetLoadingId()
        {
            LoadingId = -1;
            _imageId = null;
            Unloading = false;
        }
    }
}
