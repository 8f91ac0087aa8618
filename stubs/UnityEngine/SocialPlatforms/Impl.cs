// Stands in for Unity's UnityEngine.SocialPlatforms.Impl (UserProfile). src/ only imports the namespace; no member is called.
namespace UnityEngine.SocialPlatforms.Impl
{
	public class UserProfile { }
}
