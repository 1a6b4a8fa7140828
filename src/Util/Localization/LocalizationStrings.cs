/*
 * Fills caller-supplied hashtables with Japanese text for a set of data components, but only when
 * the requested language is Japanese. A single static method does all the work. It checks the
 * language code, then adds three kinds of entries. Member descriptions are keyed by component and
 * member name, property-grid category names by their English names, and dialog titles and messages
 * by their full English text. Nothing is returned: the caller owns the tables and reads them
 * afterwards. For any other language the tables are left exactly as passed in.
 */
namespace C1.Util.Localization {
	using System;
	using System.Collections;

	internal class LocalizationStrings {
		/// <summary>
		/// Entries go in through Hashtable.Add, which throws ArgumentException on a key that is
		/// already present. Calling this twice with the same tables, or with tables that already
		/// hold any of these keys, therefore fails partway. The entries added before the failing
		/// one stay in the tables, since nothing is rolled back.
		/// </summary>
		internal static void RegisterJapaneseStrings(Hashtable localizedStrings, Hashtable categoryStrings, Hashtable titleStrings, Hashtable messageStrings, string language) {
			// The test is a prefix match on the language code: "ja" and "ja-JP" both qualify,
			// while "en-US" adds nothing. A null language throws before any table is touched. Null
			// tables only cause a failure once the prefix matches.
			if (language.StartsWith("ja")) {
				// Description keys have the form ComponentName.MemberName, one per property,
				// method or event. This first group covers the connection component, so a lookup
				// for "C1ExpressConnection.Fill" yields the Japanese text for that method.
				localizedStrings.Add("C1ExpressConnection.AcceptChanges", "データが設定されたか、最後にAcceptChangesメソッドまたは RejectChangesメソッドが呼び出されてからなされた、すべての変更をコミットします。");
				localizedStrings.Add("C1ExpressConnection.AfterFill", "接続にアタッチされたテーブルにデータが挿入された後に発生します。");
				localizedStrings.Add("C1ExpressConnection.AfterUpdate", "データセット内のすべての変更がデータベースに更新された後に発生します。");
				localizedStrings.Add("C1ExpressConnection.AfterUpdateRow", "行に行われた変更がデータベースにコミットされた後に発生します。");
				localizedStrings.Add("C1ExpressConnection.AlwaysEscapeNames", "生成されたSQL文中のすべての名前が、データベースの予約キーワードとの衝突を避けるようにすべきかどうかを示す値を取得または設定します。");
				localizedStrings.Add("C1ExpressConnection.BeforeFill", "接続にアタッチされたテーブルにデータが挿入される前に発生します。 ");
				localizedStrings.Add("C1ExpressConnection.BeforeUpdate", "データセット内のすべての変更がデータベースに更新される前に発生します。");
				localizedStrings.Add("C1ExpressConnection.BeforeUpdateRow", "行に行われた変更がデータベースにコミットされる前に発生します。 ");
				localizedStrings.Add("C1ExpressConnection.CaseSensitive", "比較文字列で大文字小文字を区別するかどうかを決定します。");
				localizedStrings.Add("C1ExpressConnection.ChangeInProgress", "AfterChanges イベントの発生を保留するかどうかを示す値を取得または設定します。 ");
				localizedStrings.Add("C1ExpressConnection.Connection", "実行時のデータベース接続オブジェクトを返します。");
				localizedStrings.Add("C1ExpressConnection.ConnectionString", "データベースへの接続に使用される接続文字列を取得または設定します。 ");
				localizedStrings.Add("C1ExpressConnection.ConnectionTimeout", "接続を確立するための試行を中止し、エラーを生成するまでの待機時間を取得します。 ");
				localizedStrings.Add("C1ExpressConnection.ConnectionType", "データベース接続に用いるソフトウェア（ミドルウェアまたはネイティブなもの）を決定する値を取得または設定します。");
				localizedStrings.Add("C1ExpressConnection.Database", "現在のデータベースの名前、または接続が開かれてから使用されるデータベースの名前を取得します。 ");
				localizedStrings.Add("C1ExpressConnection.DataSet", "内部データセットオブジェクトを取得します。 ");
				localizedStrings.Add("C1ExpressConnection.DataSource", "データソースの場所とファイル名を取得します。 ");
				localizedStrings.Add("C1ExpressConnection.DbTables", "この C1ExpressConnection にアタッチされている C1ExpressTable コンポーネントのデータを表す C1DataTable オブジェクトのコレクションを取得します。");
				localizedStrings.Add("C1ExpressConnection.Error", "エラーが起きたときに発生します。");
				localizedStrings.Add("C1ExpressConnection.ExecutionMode", "ビジネスロジックイベントを処理するアクションを保留するか、すぐに実行するかを示す値を取得または設定します。");
				localizedStrings.Add("C1ExpressConnection.ExpressTables", "この C1ExpressConnection にアタッチされている C1DataTable オブジェクトのコレクションを取得します。 ");
				localizedStrings.Add("C1ExpressConnection.FieldDefaults", "デフォルトのフィールド設定を含む FieldDefaults オブジェクトを取得します。");
				localizedStrings.Add("C1ExpressConnection.Fill", "接続にアタッチしたテーブルに、データベースから取り出したデータを設定します。");
				localizedStrings.Add("C1ExpressConnection.FillOnRequest", "データ連結コントロールがデータを要求するときに、データセットにデータを自動的に挿入するかどうかを示す値を取得または設定します。");
				localizedStrings.Add("C1ExpressConnection.GetChildRows", "リレーションに対する子の行のリストをコードから設定するために使用されます。");
				localizedStrings.Add("C1ExpressConnection.GetExportDataSet", "このC1ExpressConnection内のすべてのテーブルに対して、データを含んでいるADO.NETのデータセットを作成し、データを挿入します。");
				localizedStrings.Add("C1ExpressConnection.HasChanges", "行の新規追加、削除または更新、オプションとしてDataRowStateEnumによるフィルタリングによって、接続データテーブルが変更され多かどうかを示す値を取得します。 ");
				localizedStrings.Add("C1ExpressConnection.Locale", "文字列比較で使用されるロケール情報を決定します。");
				localizedStrings.Add("C1ExpressConnection.NotificationModeFlags", "変更通知をデータバウンド コントロールに送信する方法を操作するためのフラグです。");
				localizedStrings.Add("C1ExpressConnection.PopExecutionMode", "別のアクションの処理中に呼び出されたアクションに影響する実行モードを復元します。");
				localizedStrings.Add("C1ExpressConnection.Provider", "OLE DB接続に対するOLE DBプロバイダの名前を取得します。");
				localizedStrings.Add("C1ExpressConnection.PushExecutionMode", "別のアクションの処理中に呼び出されたアクションに影響する実行モードを設定します。");
				localizedStrings.Add("C1ExpressConnection.ReadXml", "C1ExpressConnectionにXMLデータを読み込みます。");
				localizedStrings.Add("C1ExpressConnection.RejectChanges", "データセットにデータが挿入されるか、AcceptChanges または RejectChanges が最後に呼び出されてから、データセットに行われたすべての変更をロールバックします。");
				localizedStrings.Add("C1ExpressConnection.Relations", "C1ExpressConnectionコレクションを取得します。 ");
				localizedStrings.Add("C1ExpressConnection.Update", "変更されたすべてのデータセット行をデータベースに更新（コミット）します。");
				localizedStrings.Add("C1ExpressConnection.UpdateError", "データセットに変更をコミットしてエラーが発生するときに発生します。");
				localizedStrings.Add("C1ExpressConnection.WriteXml", "C1ExpressConnectionからXMLデータを書き込みます。");
				// The table component repeats several member names used by the connection
				// component, such as ConnectionString and AfterFill. The component prefix keeps
				// these keys distinct inside the single shared table.
				localizedStrings.Add("C1ExpressTable.AfterFill", "テーブルにデータが挿入された後に発生します。");
				localizedStrings.Add("C1ExpressTable.AfterGenerateSql", "データベースからテーブルデータを取り出すために、SQL SELECT文を生成した後に発生します。");
				localizedStrings.Add("C1ExpressTable.AfterUpdateRow", "行に行われた変更がデータベースにコミットされた後に発生します。");
				localizedStrings.Add("C1ExpressTable.AllowAddNew", "このテーブルへの新しい行の追加を許可するかどうかを示す値を取得または設定します。 ");
				localizedStrings.Add("C1ExpressTable.AllowDelete", "このテーブルからの行の削除を許可するかどうかを示す値を取得または設定します。");
				localizedStrings.Add("C1ExpressTable.BeforeFill", "テーブルにデータを設定する前に発生します。");
				localizedStrings.Add("C1ExpressTable.BeforeGenerateSql", "データベースからテーブルデータを取り出すためにSQL SELECT文が生成される前に発生します。 ");
				localizedStrings.Add("C1ExpressTable.BeforeUpdateRow", "行に行われた変更がデータベースにコミットされる前に発生します。 ");
				localizedStrings.Add("C1ExpressTable.ConnectionComponent", "このテーブルがアタッチしているC1ExpressionConnectionコンポーネントを取得または設定します。");
				localizedStrings.Add("C1ExpressTable.ConnectionString", "データベースへの接続に使用される接続文字列を取得または設定します。 ");
				localizedStrings.Add("C1ExpressTable.ConnectionTimeout", "接続を確立するための試行を中止し、エラーを生成するまでの待機時間を取得します。");
				localizedStrings.Add("C1ExpressTable.ConnectionType", "データベース接続に用いるソフトウェア（ミドルウェアまたはネイティブなもの）を決定する値を取得または設定します。");
				localizedStrings.Add("C1ExpressTable.DataAccessMode", "操作が静的モード（すべてがメモリ内に取得される）か仮想モード（大容量データセットの場合は、セグメントごとに取得される）かを指定する DataAccessModeEnum 値を取得または設定します。 ");
				localizedStrings.Add("C1ExpressTable.DataAdapter", "SelectCommandTextを用いてテーブルにデータを挿入し更新するために用いる、IDBDataAdapterコンポーネントを取得または設定します。");
				localizedStrings.Add("C1ExpressTable.Database", "現在のデータベースの名前、または接続が開かれてから使用されるデータベースの名前を取得します。 ");
				localizedStrings.Add("C1ExpressTable.DataSet", "テーブルが属する内部データセットオブジェクトを取得します。");
				localizedStrings.Add("C1ExpressTable.DataSource", "データソースの場所とファイル名を取得します。");
				localizedStrings.Add("C1ExpressTable.DbTableName", "データテーブル名を取得または設定します。 ");
				localizedStrings.Add("C1ExpressTable.ExpressConnection", "このテーブルに対するC1ExpressionConnectionコンポーネントを取得します。");
				localizedStrings.Add("C1ExpressTable.Fields", "C1ExpressTableフィールドのコレクションです。");
				localizedStrings.Add("C1ExpressTable.FillFilter", "テーブルにデータを挿入するためのフィルタ基準を取得または設定します。");
				localizedStrings.Add("C1ExpressTable.FillOnRequest", "データバウンド コントロールがデータを要求したとき、テーブルに自動的にデータを設定するかどうかを示す値を取得または設定します。");
				localizedStrings.Add("C1ExpressTable.FillSort", "テーブルにデータを挿入するためのソートフィールドとソート順を取得または設定します。");
				localizedStrings.Add("C1ExpressTable.Provider", "OLE DB接続に対する、OLE DBプロバイダ名を取得します。");
				localizedStrings.Add("C1ExpressTable.ReadOnly", "このテーブルの行の変更が許可されるかどうかを示す値を取得または設定します。");
				localizedStrings.Add("C1ExpressTable.SelectCommandText", "データベースからデータを取り出すための、コマンドテキスト（SQL文またはストアードプロシージャ）を取得または設定します。 ");
				localizedStrings.Add("C1ExpressTable.SelectCommandType", "SelectCommandTextパラメータの解釈方法を示します。");
				localizedStrings.Add("C1ExpressTable.TableName", "データ連結コントロールに提示されるテーブル名を取得または設定します。 ");
				localizedStrings.Add("C1ExpressTable.UpdateError", "エンドユーザーが変更された行から移動し、データベースを更新しようとしてエラーが発生するときに発生します。");
				localizedStrings.Add("C1ExpressTable.UserReadOnly", "連結コントロールを用いて、テーブルの行変更が許可されるかどうかを示す値を取得または設定します。");
				// The view component contributes only two keys, after which the descriptions end
				// and the category entries begin.
				localizedStrings.Add("C1ExpressView.ExpressTable", " ソースとなるC1ExpressTableコンポーネントを取得または設定します。 ");
				localizedStrings.Add("C1ExpressView.ExpressTableName", "他のフォーム内に存在するコンポーネントを含む、ソースとなるC1ExpressTableコンポーネント名を取得または設定します。");
				// Category keys are bare English names such as "Data" or "Update" with no
				// component prefix. This is the same kind of string that
				// LocalizedCategoryAttribute hands to Localizer.GetCategory.
				categoryStrings.Add("Data", "データ");
				categoryStrings.Add("ErrorHandling", "エラーハンドリング");
				categoryStrings.Add("Fill", "挿入");
				categoryStrings.Add("Misc", "その他");
				categoryStrings.Add("Update", "更新");
				// Title keys are the complete English sentences, punctuation included, so a lookup
				// only hits when the caller passes exactly the same text. Changing a single
				// character of the English message, even a trailing period, makes it miss this
				// entry unless the key here is changed to match.
				titleStrings.Add("C1ExpressTable belongs to a different C1ExpressConnection.", "C1ExpressTableは、異なるC1ExpressConnectionに属します。");
				titleStrings.Add("C1ExpressTable.DataAdapter must inherit from System.Data.Common.DbDataAdapter.", "C1ExpressTable.DataAdapterは、System.Data.Common.DbDataAdapterから継承されなければなりません。");
				// Keys can embed property names such as SelectCommandText, so renaming a property
				// inside an English message also means updating the matching key here.
				titleStrings.Add("C1ExpressTable.DataAdapter property can be specified only if C1ExpressTable.SelectCommandText is not empty.", "C1ExpressTable.DataAdapterプロパティは、C1ExpressTable.SelectCommandTextが空でない場合にのみ、指定可能です。");
				titleStrings.Add("VelteNor DataExpress", "PowerTools DataExpress");
				titleStrings.Add("Could not retrieve fields. Check ConnectionString and DbTableName or SelectCommandText properties.", "フィールドを取得できません。ConnectionStringプロパティとDbTableNameプロパティ、またはSelectCommandパラメータをチェックしてください。");
				titleStrings.Add("DbTableName property not specified.", "DbTableNameプロパティが指定されていません。");
				titleStrings.Add("Deleting a PrimaryKey field is not allowed.", "PrimaryKey フィールドを削除することはできません。");
				titleStrings.Add("Do you want to retrieve fields (existing fields will be deleted)?", "フィールドを取得しますか（既存のフィールドは削除されます）？");
				titleStrings.Add("Edit table", "テーブルの編集");
				// Keys and values need not agree on punctuation. This key has no final period
				// while its value ends with a Japanese full stop, so only the key has to match the
				// English source exactly.
				titleStrings.Add("Field name is not unique", "フィールド名が一意ではありません。");
				// Even this long key with a parenthetical part matches only as a whole string, not
				// by prefix or fragment.
				titleStrings.Add("Internal error (normally, you should not see this message): Specified table does not exists in schema.", "内部エラー（通常、このメッセージは表示されません）：指定したテーブルがスキーマ内に存在しません。");
				titleStrings.Add("Invalid database table name", "不正なデータベース テーブル名");
				titleStrings.Add("Invalid field name", "不正なフィールド名");
				titleStrings.Add("Invalid table name", "不正なテーブル名");
				titleStrings.Add("Please enter a unique name for this table", "一意のテーブル名を入力してください。");
				titleStrings.Add("Please specify non-empty field name", "空でないフィールド名を指定してください。");
				titleStrings.Add("Please specify non-empty table name", "空でないテーブル名を指定してください。");
				titleStrings.Add("Relation name is not unique", "リレーション名が一意ではありません。");
				titleStrings.Add("Selected table already exists in this composite table.", "選択したテーブルは、複合テーブル内に既に存在します。");
				titleStrings.Add("Table does not belong to the composite table.", "テーブルは複合テーブルに属していません。");
				titleStrings.Add("Table name is not unique", "テーブル名が一意ではありません。");
			}
		}

		/// <summary>
		/// The class holds no state, so an instance adds nothing over calling
		/// RegisterJapaneseStrings directly.
		/// </summary>
		public LocalizationStrings() {
		}
	}
}
