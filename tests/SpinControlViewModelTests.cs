/*
 * Tests that SpinControlViewModel, built here with value 2 and bounds 1 and 3, stops its Up and
 * Down commands at the bounds and throws when Value is set outside them.
 */
using RenvaTia.ViewModel;
using System;
using Xunit;

namespace RenvaTia.Tests
{
    public class SpinControlViewModelTests
    {
        [Fact]
        public void UpAndDownStopAtMaxAndMin()
        {
            var spin = new SpinControlViewModel(2, 1, 3);

            // From 2 with max 3, the second Up must leave Value at 3, not 4.
            spin.UpCommand.Execute(null);
            spin.UpCommand.Execute(null);
            Assert.Equal(3, spin.Value);

            // Three Downs from 3 would reach 0 without the bound.
            spin.DownCommand.Execute(null);
            spin.DownCommand.Execute(null);
            spin.DownCommand.Execute(null);
            Assert.Equal(1, spin.Value);
        }

        [Fact]
        public void ValueOutsideTheRangeThrows()
        {
            var spin = new SpinControlViewModel(2, 1, 3);

            var error = Assert.Throws<Exception>(() => spin.Value = 4);
            Assert.Equal("Must be between 1 and 3", error.Message);
        }
    }
}
