/*
 * Drives the teller window on the client for the focused player. Each Think shows the bank balance
 * and the total worth of the cash items carried. It also installs SlotFilter, so storage slots
 * react only to items already placed in the proxy slots. Withdraw and Deposit read the input field
 * and the proxy slots and hand off to the machine's client RPC methods, and OnClose removes the
 * filter.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutomaticTellerMachineWindow : MachineWindow<AutomaticTellerMachine> {

    public StringEvent CurrentBankBalance;
    public StringEvent LocalBalance;
    public InputField BalanceInputField;
    public ProxySlotProxy[] ProxySlots;

    private EntityStats _focusedStats;
    private Inventory _inventory;

    public override void Think() {

        // Stats and inventory are looked up once from the focused player and cached for later
        // ticks.
        if (this._focusedStats == null || this._inventory == null) {

            var focusedPlayerRoot = Singleton<GameManager>.Instance.FocusedPlayer;
            this._focusedStats = focusedPlayerRoot.GetComponent<EntityStats>();
            this._inventory = focusedPlayerRoot.GetComponent<Inventory>();

        }
        var cashFluidEffect = this._focusedStats.GetFluidEffect(this.Target.CashKey);
        // The float balance is cast to int, so 12.7 is shown as 12.
        this.CurrentBankBalance.SafeInvoke(((int)cashFluidEffect.GetValue(true)).ToString());
        
        int localBalance = 0;

        for (int i = 0; i < this.Target.CashItems.Count; i++) {
            
            var current = this.Target.CashItems[i];
            int count = this._inventory.CountItem(current);
            
            var cashComponent = current.GetComponent<ItemComponentCashItem>();
            if (cashComponent == null) {

                continue;

            }
            // The local balance sums value times count for each listed cash type; for example, 3
            // items of value 20 and 1 of value 100 give 160.
            localBalance += (cashComponent.Value * count);

        }

        this.LocalBalance.SafeInvoke(localBalance.ToString());

        UIStorage.SlotFilter = SlotFilter;
        
    }

    private bool SlotFilter(ItemObject item) {

        if (item == null) {

            return false;

        }
        foreach (var proxySlot in this.ProxySlots) {

            if (item == proxySlot.Slot.GetItem()) {

                return true;

            }

        }

        return false;

    }

    public void Withdraw() {
        int count;
        // Text that does not parse as an int sends nothing, and the server rejects negative
        // values.
        if (!int.TryParse(this.BalanceInputField.text, out count)) {
            return;
        }
        this.Target.WithdrawClient(count);
    }

	public void Deposit() {

		ItemObject slot1 = this.ProxySlots[0].Slot.GetItem();
		ItemObject slot2 = this.ProxySlots[1].Slot.GetItem();
		ItemObject slot3 = this.ProxySlots[2].Slot.GetItem();
		
		if (slot1 == null && slot2 == null && slot3 == null) {
            
			Singleton<AlertManager>.Instance.GenericTextClient("No Cash To Deposit!");
			return;

		}
		this.Target.DepositClient(
            slot1 == null ? -1 : slot1.GetItemId(), 
            slot2 == null ? -1 : slot2.GetItemId(), 
            slot3 == null ? -1 : slot3.GetItemId());
		
        // The proxy slots are cleared right after the request is sent, without waiting for the
        // server's reply.
        foreach (var slot in this.ProxySlots) {

            slot.Slot.SetItem(null);

        }

	}

    protected override void OnClose() {

        UIStorage.SlotFilter = null;

    }
}
