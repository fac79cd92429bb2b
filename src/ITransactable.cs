using System.Collections.Generic;

/// <summary>
/// Something that holds items and trades them: a pawn's inventory, a container or a shop.
/// </summary>
public interface ITransactable {
	List<SlotItemS>	GetSiSs();
	string			GetName();
	string			GetGold();
	string			GetMass();
	bool			CheckMass(float _mass);
	void			AddMass(float _mass);
	void			Setgold(float _gold);
	TransactionInfo	Transact(ITransactable _to, SlotItemS _siS, int _qunatity);
}
