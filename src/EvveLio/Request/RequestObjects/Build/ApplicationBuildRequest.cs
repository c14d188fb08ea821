/*
 * Request body for the application/build endpoint, carrying an OS name, a version string and a
 * new_build flag; the server's answer is read into ApplicationBuildResult as a build_no.
 */
namespace EvveLio.Request.RequestObjects.Build
{
    public class ApplicationBuildRequest : RequestParams<ApplicationBuildResult>
    {
        internal override string endPoint
        {
            get { return "application/build"; }
        }

        public string os { get; set; }
        public string version_no { get; set; }
        public bool new_build { get; set; }

        public ApplicationBuildRequest(string os, string versionNo, bool newBuild)
        {
            this.os = os;
            this.version_no = versionNo;
            this.new_build = newBuild;
        }
    }


    public class ApplicationBuildResult
    {
        public int build_no { get; set; }
    }
}
