/*
 * Describes one inventory charge in two forms. InventoryCost is the serializable, editor-exposed
 * class that names the inventory through a reference resolved by its Target. InventoryCostData is
 * a value type holding the resolved inventory directly. InventoryCostData can be built from either
 * form and compares all four fields for equality. Its checksum depends only on amount, recipient
 * and operator.
 */
using System;
using Carbon.Attributes;
using Carbon.Core;
using LitJson;

namespace Carbon.Simulation.Data
{
	public struct InventoryCostData : IInventoryCost, IEquatable<InventoryCostData>
	{
		public InventoryAttributes Inventory { get { return inventory; } set { inventory = value; } }
		public int Amount { get { return amount; } set { amount = value; } }
		public CostRecipient Recipient { get { return recipient; } set { recipient = value; } }
		public TransactionOperator Operator { get { return transactionOperator; } set { transactionOperator = value; } }

		public InventoryCostData(InventoryAttributes inventoryID, int amount, CostRecipient recipient, TransactionOperator transactionOperator)
		{
			inventory = inventoryID;
			this.amount = amount;
			this.recipient = recipient;
			this.transactionOperator = transactionOperator;
		}

		public InventoryCostData(InventoryCostData other)
		{
			inventory = other.Inventory;
			amount = other.Amount;
			recipient = other.Recipient;
			transactionOperator = other.Operator;
		}

		/// <summary>
		/// Takes the inventory that the source's reference resolves to at this moment, so later
		/// changes to that reference are not seen by this value.
		/// </summary>
		public InventoryCostData(InventoryCost inventoryCost)
		{
			inventory = inventoryCost.Inventory;
			amount = inventoryCost.Amount;
			recipient = inventoryCost.Recipient;
			transactionOperator = inventoryCost.Operator;
		}

		/// <summary> Compute the checksum. </summary>
		/// <returns> The checksum, including all fields except the reference to the inventory ID. </returns>
		public int GetChecksum()
		{
			// For example, amount 5, recipient value 1 and operator value 2 give 5 + 7 + 13 + 46 =
			// 71. Unchecked lets a very large amount wrap around instead of throwing in a checked
			// context.
			return unchecked(amount + (int)recipient * 7 + 13 + (int)transactionOperator * 23);
		}

		public override int GetHashCode()
		{
			// Mixes the inventory's ID hash with the other fields, weighting amount by 3,
			// recipient by 7 and operator by 23.
			return unchecked(inventory.ID.GetHashCode() + amount * 3 + (int)recipient * 7 + (int)transactionOperator * 23);
		}

		public override bool Equals(object obj)
		{
			// A null or an object of any other type yields false before the cast is tried.
			return obj is InventoryCostData && Equals((InventoryCostData)obj);
		}

		public bool Equals(InventoryCostData other)
		{
			// Delegates to the operator so that Equals and == always agree.
			return this == other;
		}

		public static bool operator == (InventoryCostData lhs, InventoryCostData rhs)
		{
			// All four fields must match. The inventory is compared with its own == operator,
			// while the others are value comparisons.
			return lhs.Inventory == rhs.Inventory
				&& lhs.Amount == rhs.Amount
				&& lhs.Recipient == rhs.Recipient
				&& lhs.Operator == rhs.Operator;
		}

		public static bool operator != (InventoryCostData lhs, InventoryCostData rhs)
		{
			return !(lhs == rhs);
		}

		private InventoryAttributes inventory;
		private int amount;
		private CostRecipient recipient;
		private TransactionOperator transactionOperator;
	}

	[Serializable]
	public class InventoryCost : IInventoryCost
	{
		[JsonElement(Name = "InventoryID")]
		[RequiredReference]
		[PropertyMetadata(exposed: true, category: "Inventory ID", group: "InventoryCost", description: "The ID used to identify the inventory (case insensitive) for the cost.")]
		public Reference<InventoryAttributes> InventoryID
		{
			get { return inventoryID; }
			set { inventoryID = value; }
		}

		[JsonIgnore(JsonIgnore.IgnoreBoth)]
		[PropertyMetadata(exposed: false)]
		public InventoryAttributes Inventory
		{
			// Kept out of JSON, so only the reference is serialized. This resolves the reference
			// again on each read.
			get { return inventoryID.Target; }
		}

		[JsonElement(Name = "Amount")]
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(exposed: true, category: "Amount", group: "InventoryCost", description: "The amount for cost.")]
		public int Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		[JsonElement(Name = "Recipient")]
		[PropertyMetadata(exposed: true, category: "Recipient", group: "InventoryCost", description: "The party from where the cost will be deducted/added (i.e. the one who receives the bill).")]
		public CostRecipient Recipient
		{
			get { return recipient; }
			set { recipient = value; }
		}

		[JsonElement(Name = "Operator")]
		[RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.BlackList, typeof(TransactionOperator), TransactionOperator.None)]
		[PropertyMetadata(exposed: true, category: "Operator", group: "InventoryCost", description: "The operation to be performed when charging the bill")]
		public TransactionOperator Operator
		{
			get { return transactionOperator; }
			set { transactionOperator = value; }
		}

		public override string ToString()
		{
			// The doubled braces print as literal braces, giving text like "InventoryCost {
			// target: 5 - operator by recipient }".
			return string.Format("InventoryCost {{ {0}: {1} - {2} by {3} }}", InventoryID.Target, Amount, Operator, Recipient);
		}

		private Reference<InventoryAttributes> inventoryID;
		private int amount;
		private CostRecipient recipient;
		private TransactionOperator transactionOperator;
	}
}
