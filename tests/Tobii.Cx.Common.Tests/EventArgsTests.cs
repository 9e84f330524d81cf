/*
 * Checks how power-board event arguments read a raw answer of the form command, values, then a +
 * or - sign, and how they travel through a DataContractSerializer. Each args type is built from an
 * event key, a success flag and the answer text, and exposes typed values taken from the fields
 * between the command and the sign. Refused, empty or null answers are expected to leave those
 * values at their defaults rather than throw.
 */
using System.IO;
using System.Runtime.Serialization;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;
using Xunit;

namespace Tobii.Cx.Common.Tests
{
    public class EventArgsTests
    {
        [Fact]
        public void AnswersAreReadBetweenTheCommandAndTheSign()
        {
            // The first number after TMP is read as the board temperature and the second as the
            // chassis temperature, 31 and 35 here.
            var temperature = new TemperatureEventArgs(PowerBoardEvent.Temperature, true, "TMP,31,35,+");
            Assert.Equal(31, temperature.BoardTemperature);
            Assert.Equal(35, temperature.ChassiTemperature);

            var limits = new ShutdownTemperatureLimitsEventArgs(PowerBoardEvent.ShutdownTemperatureLimits, true, "STL,60,55,+");
            Assert.Equal(60, limits.PortableValue);
            Assert.Equal(55, limits.MountedValue);

            Assert.Equal("TC12R-123456789012", new TextEventArgs(PowerBoardEvent.SerialNumber, true, "SER,TC12R-123456789012,+").Text);
            Assert.Equal(2, new ExternalPowerEventArgs(PowerBoardEvent.ExternalPower, true, "EXT,2,+").Value);
            Assert.True(new EnabledEventArgs(PowerBoardEvent.Bluetooth, true, "BLT,1,+").Enabled);
            Assert.False(new EnabledEventArgs(PowerBoardEvent.Bluetooth, true, "BLT,0,+").Enabled);
        }

        [Fact]
        public void WirelessLanAnswerHoldsADisableFlag()
        {
            // WRD carries a disable flag, so 0 is read as enabled and 1 as disabled, and a refused
            // answer reports disabled.
            Assert.True(new WLanRfEnabledEventArgs(PowerBoardEvent.WLanRf, true, "WRD,0,+").Enabled);
            Assert.False(new WLanRfEnabledEventArgs(PowerBoardEvent.WLanRf, true, "WRD,1,+").Enabled);
            Assert.False(new WLanRfEnabledEventArgs(PowerBoardEvent.WLanRf, false, "WRD,-").Enabled);
        }

        [Fact]
        public void RefusedOrEmptyAnswersGiveNoValues()
        {
            var refused = new TextEventArgs(PowerBoardEvent.SerialNumber, false, "SER,-");
            Assert.False(refused.Success);
            Assert.Equal("", refused.Text);
            Assert.Equal(0, new IntEventArgs(PowerBoardEvent.MountedModeAllow, false, "").Value);
            Assert.Equal(0, new TemperatureEventArgs(PowerBoardEvent.Temperature, false, null).ChassiTemperature);
        }

        [Fact]
        public void EventsCrossWcfAsKnownTypes()
        {
            // The object is written through the base type PowerBoardEventArgs, so the derived
            // types must be listed as known types for the serializer to accept and rebuild them.
            var serializer = new DataContractSerializer(typeof(PowerBoardEventArgs),
                new[] { typeof(AudioChannelEventArgs), typeof(EnabledEventArgs), typeof(InfoMessageEventArgs) });
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new AudioChannelEventArgs(PowerBoardEvent.AudioChannels, true, "ACH,3,+"));
            stream.Position = 0;

            var channel = (AudioChannelEventArgs)serializer.ReadObject(stream);
            // The args were built with AudioChannels, yet after the round trip the test expects
            // AudioChannel as the ID.
            Assert.Equal(PowerBoardEvent.AudioChannel, channel.ID);
            Assert.True(channel.Success);
            Assert.Equal(AudioChannel.Stereo, channel.Channel);
        }
    }
}
