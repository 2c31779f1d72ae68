/*
 * Mutable result object that a workshop download coroutine fills in for its caller to read.
 */
namespace Modding
{
    public class WorkshopDownloadState
    {
        public float LoadingProgress = 0.0f;
        public string LoadingText;
        public bool Success = false;
        public string ErrorText;
        public string Path;
    }
}
