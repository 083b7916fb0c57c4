using System;

namespace Common.Net {
  public static class UriUtils {
    /// <summary>
    /// Makes the URI for one (port, scheme) pair: a bare host takes both, a full URI keeps its host
    /// and path.
    /// </summary>
    public static Uri ParseUri(this string endpoint, int port, string scheme) {
      var builder = endpoint.Contains("://") ? new UriBuilder(endpoint) : new UriBuilder(scheme, endpoint, port);
      builder.Scheme = scheme;
      builder.Port = port;
      return builder.Uri;
    }
  }
}
