using System;
using System.Threading;
using System.Threading.Tasks;
using Talroto.Functional;
using Xunit;

namespace AldeTro.Tests.TalrotoLibrary
{
	public class RetryTests
	{
		static Task<int> Run(int failures, Func<Exception> error, CancellationToken ct = default(CancellationToken))
		{
			int calls = 0;
			return Retryable.Retry(() =>
			{
				if (++calls <= failures)
					throw error();
				return Task.CompletedTask;
			}).OnException(2, ct).Invoke().ContinueWith(t => t.IsFaulted || t.IsCanceled ? -calls : calls);
		}

		[Fact]
		public async Task FailuresAreRetriedUpToTheLimitButNotCancellations()
		{
			Assert.Equal(3, await Run(2, () => new InvalidOperationException()));
			Assert.Equal(-3, await Run(3, () => new InvalidOperationException()));
			Assert.Equal(-1, await Run(1, () => new OperationCanceledException()));
			Assert.Equal(-1, await Run(1, () => new InvalidOperationException(), new CancellationToken(true)));
		}
	}
}
