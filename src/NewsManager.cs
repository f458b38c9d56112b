/*
 * Reads and writes News rows in the local database connection held by the base class. UpdateList
 * replaces the whole table when both the stored rows and the incoming list are non-empty, and
 * otherwise only appends the incoming items.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Net.Http;
using System.Collections.Generic;
using SQLite.Net.Async;

namespace Zalvitra
{
	public class NewsManager : BaseManager
	{
		public NewsManager()
		{
		}

		// vraca listu novosti
		public async Task<List<News>> GetList()
		{
			// uzmi iz lokalne baze
		    return await db.Table<News>().OrderByDescending(item => item.Date).ToListAsync();
		}

		// vraca jednu novost
		public async Task<News> GetSingleNews(int id)
		{
			// uzmi iz lokalne baze
			return await db.GetAsync<News>(id);
		}


		public async Task<bool> Insert(List<News> items)
        {
			// dodaj novosti
			await db.InsertAllAsync(items);
			// Always returns true; a failing insert shows up as an exception from the awaited
			// call, not as false.
			return true;
		}

		/// <summary>
		/// Worked cases: 5 stored and 3 incoming drops and recreates the table, leaving only those
		/// 3; 0 stored and 3 incoming just inserts the 3; 5 stored and 0 incoming takes the else
		/// branch, inserts nothing and keeps the 5.
		/// </summary>
		public async Task<bool> UpdateList(List<News> items)
		{
			var allItems = await db.Table<News>().ToListAsync();
			if (allItems.Count > 0 && items.Count > 0)
			{
				await db.DropTableAsync<News>();
				await db.CreateTableAsync<News>();
				if (items.Count > 0)
				{
					await db.InsertAllAsync(items);			
				}
			}
			else
			{
				await db.InsertAllAsync(items);			
			}
			return true;
		}

		public async Task<bool> UpdateSingle(News item)
		{
			await db.UpdateAsync(item);
			return true;
		}
	}
}
