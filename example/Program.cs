/*
 * Recreates a PostgreSQL database from NotesContext's model, then walks one shared context through
 * creating, reading, updating and soft-deleting notes via CRUDRepository, printing each state.
 * Every repository call only stages changes until SaveChangesAsync writes them. The change tracker
 * is cleared after each save so that the next reads come back from the database.
 */
using Melrinix.X.Common.Core.Entities;
using Melrinix.X.Common.Infrastructure.EFCoreAdapter;
using Melrinix.X.Common.Infrastructure.EFCoreAdapter.Repositories;
using Microsoft.EntityFrameworkCore;
using Npgsql;

// The server comes from X_POSTGRES; the example drops and creates its own database, x_example.
var connection = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("X_POSTGRES")
    ?? "Host=localhost;Username=postgres;Password=postgres") { Database = "x_example" };
using var db = new NotesContext(new DbContextOptionsBuilder().UseNpgsql(connection.ConnectionString).Options);
// EnsureDeleted must come first because EnsureCreated does nothing to a database that already
// exists, so each run starts from an empty schema.
db.Database.EnsureDeleted();
db.Database.EnsureCreated();

var notes = new CRUDRepository<Note, int>(db);
await notes.AddRangeAsync([new Note { Text = "Buy milk" }, new Note { Text = "Call Ann", Priority = Priority.High }]);
await notes.SaveChangesAsync();
db.ChangeTracker.Clear();

Note[] page = await notes.GetAllAsync(offset: 0, limit: 10);
foreach (var note in page)
    Print("listed", note);

page[0].Text = "Buy oat milk";
await notes.UpdateAsync(page[0]);
// This is a soft delete: the row stays and DeletedAt gets the current UTC time, which the last
// read prints.
await notes.DeleteAsync(page[1]);
await notes.SaveChangesAsync();
db.ChangeTracker.Clear();

Print("updated", (await notes.FindAsync(page[0].Id))!);
Print("deleted", await notes.FindEvenIfDeletedAsync(page[1].Id));

static void Print(string what, Note note) => Console.WriteLine(
    $"{what}: #{note.Id} serial {note.Serial} {note.Priority} \"{note.Text}\" row version {note.RowVersion} deleted at {note.DeletedAt?.ToString("u") ?? "-"}");

public enum Priority { Normal, High }

public class Note : IDeletableEntity<int>
{
    public int Id { get; set; }
    public int Serial { get; set; }
    public uint RowVersion { get; set; }
    public Priority Priority { get; set; }
    public string Text { get; set; } = "";
    public DateTime? DeletedAt { get; set; }
    public void Delete() => DeletedAt = DateTime.UtcNow;
}

public class NotesContext(DbContextOptions options) : XSnakeCaseDbContext(options)
{
    public DbSet<Note> Notes => Set<Note>();
}
