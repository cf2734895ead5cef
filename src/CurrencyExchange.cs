
/// <summary>
/// Describes one currency exchange offer and predicts its cost: each exchange yields amount plus
/// bonus of the output currency and costs the schedule entry for that exchange's position today,
/// with the last entry repeating once the schedule runs out. PredictExchange works out how many
/// exchanges cover a shortfall, ExchangeRate prices a fixed number, and both report today's count
/// and the limit so OverLimit can be checked.
/// </summary>
public sealed class CurrencyExchange : JsonSerializable.ISerializable {
    public int id;
    public int amount;
    public int bonus;
    /// <summary>
    /// A negative limit means there is no daily cap, as HasLimit reads it.
    /// </summary>
    public int limit = -1;
    public Currency output;
    public Currency input;
    public int[] schedule;
    public int exchangesToday;

    public int AmountPlusBonus {
        get { return amount + bonus; }
    }

    public void Serialize(JsonSerializable.IStreamSerializer s) {
        s.Serialize("id", ref id);
        s.Serialize("bonus", ref bonus);
        s.Serialize("amount", ref amount);
        s.Serialize("limit", ref limit);
        s.SerializeEnum("output", ref output);
        s.SerializeEnum("input", ref input);
        s.SerializeArray("schedule", ref schedule);
        s.Serialize("exchanges_today", ref exchangesToday);
    }

    public struct Prediction {
        public Cost source;
        public Cost target;
        public int exchangesNeeded;
        public int exchangesToday;
        public int exchangeLimit;

        public bool HasLimit { get { return exchangeLimit >= 0;} }
        /// <summary>
        /// True when the planned exchanges plus those already made today would exceed the cap; e.g.
        /// limit 5, 4 made and 2 needed is over.
        /// </summary>
        public bool OverLimit { get { return HasLimit && exchangesNeeded + exchangesToday > exchangeLimit; } }
    }

    public Prediction PredictExchange(Cost cost) {
        // Shortfall between the required amount and what the account holds; zero or less means no
        // exchanges are needed and the costs stay at 0.
        int remainingTarget = cost.Amount - Account.Instance.GetCurrency(cost.Currency);
        int sourceAmount = 0;
        int targetSingle = AmountPlusBonus;
        int exchangesNeeded = 0;
        // Starts pricing at today's position in the schedule, clamped to the last entry.
        int simulatedExchanges = System.Math.Min(exchangesToday, schedule.Length - 1);
        // E.g. shortfall 250, 100 per exchange, schedule [10,20,40], one made today: costs 20, 40,
        // 40, so 3 exchanges, source 100, target 300.
        while (remainingTarget > 0) {
            remainingTarget -= targetSingle;
            sourceAmount += schedule[simulatedExchanges];
            exchangesNeeded++;
            simulatedExchanges = System.Math.Min(simulatedExchanges + 1, schedule.Length - 1);
        }

        return new Prediction {
            target = new Cost(targetSingle * exchangesNeeded, cost.Currency),
            source = new Cost(sourceAmount, input),
            exchangesNeeded = exchangesNeeded,
            exchangesToday = exchangesToday,
            exchangeLimit = limit
        };
    }

    /// <summary>
    /// Prices exactly numExchanges exchanges from today's schedule position, without checking the
    /// account's balance or the limit.
    /// </summary>
    public Prediction ExchangeRate(int numExchanges) {
        int target = AmountPlusBonus * numExchanges;
        int source = 0;
        int remainingExchanges = numExchanges;
        int scheduledToday = System.Math.Min(exchangesToday, schedule.Length - 1);
        while (remainingExchanges > 0) {
            source += schedule[scheduledToday];
            scheduledToday = System.Math.Min(scheduledToday + 1, schedule.Length - 1);
            remainingExchanges--;
        }
            
        return new Prediction {
            target = new Cost(target, output),
            source = new Cost(source, input),
            exchangesNeeded = numExchanges,
            exchangesToday = exchangesToday,
            exchangeLimit = limit
        };
    }
}
