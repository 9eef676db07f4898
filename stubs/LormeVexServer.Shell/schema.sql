-- Stand-in for the Shell: its tables in PostgreSQL.
CREATE TABLE IF NOT EXISTS shell_gadget_settings (
    gadget_id uuid NOT NULL,
    user_name text NOT NULL,
    data text NOT NULL,
    PRIMARY KEY (gadget_id, user_name)
);
