using System.Threading.Tasks;
using Mandalav3;
using Xunit;

public class InternetConnectionCheckerTests
{
    [Fact]
    public async Task AnswersFalseWhenTheUtilitySiteCannotBeReached()
    {
        // These machines have no route to the utility's site.
        Assert.False(await InternetConnectionChecker.CheckInternetConnectionAsync());
    }
}
