// The player's coin balance, kept in the saved data.
public class IACCoinManager {
	public long GetCurrentBalance() {
		return PersistedDataManager.instance.GetCoinBalance();
	}

	public void Deposit(long amount) {
		PersistedDataManager.instance.RecordCoinData(GetCurrentBalance() + amount);
	}

	public void Withdraw(long amount) {
		PersistedDataManager.instance.RecordCoinData(GetCurrentBalance() - amount);
	}
}
