using System.Net;

namespace Admin.Tests
{
    // Answers 500 to the request that a test names ("PUT /api/HoaDon"), and hands every other on to the API.
    public class TuChoiHandler : DelegatingHandler
    {
        /// <summary>
        /// Null passes everything. The match is exact and case-sensitive on method and path,
        /// without the query string.
        /// </summary>
        public string? TuChoi { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            TuChoi == $"{request.Method} {request.RequestUri!.AbsolutePath}"
                ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError))
                : base.SendAsync(request, cancellationToken);
    }
}
