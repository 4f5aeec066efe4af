/*
 * Fetches the client nominee and POA page through a freshly signed-in Site and checks the decoded
 * values of its text boxes and text areas for two client ids: one with a POA and a minor nominee's
 * guardian, one without a POA.
 */
using Xunit;

public class NsdlClientTests
{
    /// <summary>
    /// The path ends at Id= so each test appends the client id to it.
    /// </summary>
    const string Page = "/management/frmNsdlClients_NomineePOA.aspx?Id=";

    [Fact]
    public void ShowsTheClientsPoaAndMinorsGuardian()
    {
        string page = new Site().Get(Page + "10000002");
        Assert.Equal("POA001", Site.Field(page, "txtID"));
        Assert.Equal("BROKER POA", Site.Field(page, "txtName"));
        Assert.Equal("Power of attorney to the broker for delivery of securities", Site.Field(page, "txtPOADetail"));
        Assert.Equal("30-Jun-2025", Site.Field(page, "txtActivationDate"));
        Assert.Equal("Guardian", Site.Field(page, "txtNomineeGuardianType"));
        Assert.Equal("Meena Shah", Site.Field(page, "memoMinorNomineeGuardianName"));
        Assert.Equal("14 May 2012", Site.Field(page, "txtMinorGuardianDOB"));
        Assert.Equal("21 Aug 2015", Site.Field(page, "txtMinorNomineeDOB"));
        Assert.Equal("12 Lake Road Flat 4 Andheri Mumbai 400053", Site.Field(page, "memoMinorNomineeGuardianAddress"));
    }

    [Fact]
    public void ClientWithoutPoaShowsItsNomineeWithBlankPoa()
    {
        string page = new Site().Get(Page + "10000001");
        // Site.Field fails the test when the id is missing from the page, so an empty string
        // asserts the box is there but blank.
        Assert.Equal("", Site.Field(page, "txtID"));
        Assert.Equal("", Site.Field(page, "txtActivationDate"));
        Assert.Equal("Nominee", Site.Field(page, "txtNomineeGuardianType"));
        Assert.Equal("Asha Rao", Site.Field(page, "memoNomineeGuardianName"));
        Assert.Equal("", Site.Field(page, "memoMinorNomineeGuardianAddress"));
    }
}
