namespace Shared
{
	/// <summary>
	/// ココ曰回のゲーム中に動くことになるオブエクト間の統一性を保つインタフェース
	/// </summary>
	interface IGameObject
	{
		/// <summary>
		/// オブジェクトの初期化関数
		/// </summary>
		void Initialize(
			Microsoft.Xna.Framework.Graphics.GraphicsDevice gfx,//描画メインデバイス
			Microsoft.Xna.Framework.GameWindow              window,//ゲーム画面
			Microsoft.Xna.Framework.Graphics.SpriteBatch    sprite);//スプライトバッチ

		/// <summary>
		/// オブジェクトの更新関数
		/// </summary>
		void Update(
			Microsoft.Xna.Framework.GameTime gameTime);//経過時刻

		/// <summary>
		/// オブジェクトの描画関数
		/// </summary>
		void Draw(
			Microsoft.Xna.Framework.GameTime gameTime);//経過時刻

		/// <summary>
		/// ポジションセッター
		/// </summary>
		void SetPosition(float x, float y);

		/// <summary>
		/// ポジションゲッター
		/// </summary>
		Microsoft.Xna.Framework.Vector2 GetPosition();
	}
}
