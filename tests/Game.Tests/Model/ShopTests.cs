/*
 * Checks shop behaviour on a fresh user built from the shared test config. Payments credit gems,
 * and a repeated order id is ignored. Resource prices past the last tier follow that tier. The
 * builder pack offer opens only once a further builder is finished, and it closes after it is
 * bought. xUnit builds a new instance for every fact, so each test gets its own config and user
 * from the field initializer and the constructor.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Net;
using GameServer;
using Xunit;

namespace Game.Tests.Model
{
    public class ShopTests
    {
        private readonly Config _config = ModelWorld.MakeConfig();
        private readonly User _user;

        public ShopTests()
        {
            _user = ModelWorld.NewUser(_config);
        }

        /// <summary>
        /// Reads the gem count straight from the city's resources, so each read shows the balance
        /// after the most recent call.
        /// </summary>
        private int Gems { get { return _user.City.Resources.Value[ResourceId.Gems]; } }

        [Fact]
        public void PaymentIsGrantedOncePerOrderId()
        {
            var gems = Gems;
            Payment payment;
            RealGood good;
            Assert.True(_user.Payments.Payment(UserCredentialsType.DeviceId, "gems_100", "order-1", out payment, out good));
            var paid = Gems;
            Assert.True(paid > gems);
            // Replaying order-1 returns false and leaves the balance where the first payment put
            // it.
            Assert.False(_user.Payments.Payment(UserCredentialsType.DeviceId, "gems_100", "order-1", out payment, out good));
            Assert.Equal(paid, Gems);
            // A new order id for the same good is paid again and raises the balance further.
            Assert.True(_user.Payments.Payment(UserCredentialsType.DeviceId, "gems_100", "order-2", out payment, out good));
            Assert.True(Gems > paid);
        }

        [Fact]
        public void ACountPastTheLastPriceTierIsPricedAlongTheLastTier()
        {
            // 100000 gold costs 500 but 200000 costs 995, not 1000. The second count is therefore
            // priced along the last tier's rate rather than scaled from the first.
            Assert.Equal(500, _config.Shop.ResourcePrice(100000, ResourceId.Gold));
            Assert.Equal(995, _config.Shop.ResourcePrice(200000, ResourceId.Gold));
        }

        [Fact]
        public void BuilderPackOfferNeedsTwoBuildersAndIsSoldOnce()
        {
            var offer = SpecialOffer.FromGood("builder_pack");
            // The new user starts short of the builders the offer needs, so it is unavailable.
            Assert.False(_user.Offers.Available(_user, offer));

            WorkerBuilding worker;
            Assert.Equal(ChangeCityReply.Success, _user.Build(_config.Building[PlainConfig.Builder], new FVector(35f, 35f), Rotation.R0, true, out worker));
            // Moving the clock five minutes ahead finishes the new builder, and only a finished
            // builder makes the offer available.
            _user.Complete(_user.Now + System.TimeSpan.FromMinutes(5));
            Assert.True(_user.Offers.Available(_user, offer));

            Payment payment;
            RealGood good;
            // Buying the pack through a payment removes the offer, so it can be sold only once.
            Assert.True(_user.Payments.Payment(UserCredentialsType.DeviceId, "builder_pack", "order-3", out payment, out good));
            Assert.False(_user.Offers.Available(_user, offer));
        }
    }
}
