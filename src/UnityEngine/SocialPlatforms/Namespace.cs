namespace UnityEngine.SocialPlatforms { }
