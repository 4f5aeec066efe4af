/*
 * Pins the three number formats of Converter with exact strings. Indian grouping puts three digits
 * after the last separator and two between the others, so 1234567.891 becomes 12,34,567.89.
 * 0.12345 has digits past the second decimal, so it gets four and rounds to 0.1235.
 */
using Xunit;

public class ConverterTests
{
    readonly Converter converter = new Converter();

    [Fact]
    public void IndianGroupingKeepsTheSignWithTwoDecimals()
    {
        Assert.Equal("12,34,567.89", converter.getFormattedvaluewithoriginalsign(1234567.891m));
        Assert.Equal("-1,00,000.00", converter.getFormattedvaluewithoriginalsign(-100000m));
        Assert.Equal("999.50", converter.getFormattedvaluewithoriginalsign(999.5m));
    }

    [Fact]
    public void TwoDecimalsOrFourWhereTheValueHasMore()
    {
        Assert.Equal("1,23,456.70", converter.getFormattedvaluecheckorginaldecimaltwoorfour(123456.7m));
        Assert.Equal("-12,345.6789", converter.getFormattedvaluecheckorginaldecimaltwoorfour(-12345.6789m));
        Assert.Equal("0.1235", converter.getFormattedvaluecheckorginaldecimaltwoorfour(0.12345m));
    }

    [Fact]
    public void UsGrouping()
    {
        Assert.Equal("1,234,567.89", converter.formatmoneyinUs(1234567.891m));
        Assert.Equal("-1,000.00", converter.formatmoneyinUs(-1000m));
    }
}
